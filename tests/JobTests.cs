// One short test a job of shared/SCOPE.md, through the scene the start builds, its commands and its frame loop.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static World;

/// <summary>
/// The tests share one World from World.Get(). A test that leaves the title screen puts it back
/// with w.ToTitle() in a finally block, so this happens even when an assertion fails. Tests that go
/// through Setup.Play use their own folder from NewFolder.
/// </summary>
public class JobTests
{
    readonly World w = World.Get();
    /// <summary>
    /// Read anew at each use, so P follows whatever w.Player holds at that moment.
    /// </summary>
    BallHolderController P => w.Player;

    /// <summary>
    /// Looks up a non-public instance field on the object's runtime type by reflection. Private
    /// fields of base classes are not found this way, and for a missing field GetField gives null,
    /// so GetValue then throws.
    /// </summary>
    static object Private(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// A GUID-named path under Setup.DataPath, so each caller gets a folder no earlier run has
    /// saved into; nothing here creates it.
    /// </summary>
    static string NewFolder() => Path.Combine(Setup.DataPath, Guid.NewGuid().ToString());

    /// Runs frames long enough for a physics step.
    static void Fall() => EngineHost.Run(0.04f);

    /// <summary>
    /// Passes when the distance between the two vectors is under 0.01, not axis by axis; the
    /// failure message shows both.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{expected} != {actual}");

    /// <summary>
    /// Every live Text whose object name matches exactly, such as the name tags or the joined-name
    /// rows.
    /// </summary>
    static Text[] Texts(string name) => Live<Text>().Where(t => t.name == name).ToArray();

    [Fact]
    public void StartUpShowsTheTitleWithTheSavedNameAndTheBanner()
    {
        Assert.Equal(3 / 60f, w.TitleTime, 4);
        Assert.Contains("android: com.jni.CallbackHelper.showBanner(Home)", w.Log.ToString());
        // The name saved by earlier runs fills the name field and is also the player's name.
        Assert.Contains("field NameField: Yuki", w.Do("screen"));
        Assert.Equal("Yuki", P.PlayerName);
    }

    [Fact]
    public void TypedNameIsSavedEncryptedAndShownAtTheNextStart_AnEmptyOnePlaysAsNewPlayer()
    {
        var folder = NewFolder();
        // Setup.Play returns the output and exit code of a whole run on the given folder; here the
        // run types a name and must end with code 0.
        Assert.Equal(0, Setup.Play(folder, "name Ann").exitCode);
        // The save file lies under ObjectStorage/DefaultKVS in the folder and must not hold the
        // typed name as plain text. A later run on the same folder still shows that name.
        var file = File.ReadAllText(Path.Combine(folder, "ObjectStorage", "DefaultKVS"));
        Assert.DoesNotContain("Ann", file);
        Assert.Contains("field NameField: Ann", Setup.Play(folder, "screen").output);

        // A new folder has no saved name, so starting a match lists the player as newPlayer
        // followed by a digit from 1 to 4.
        var fresh = Setup.Play(NewFolder(), "tap StartButton", "screen").output;
        Assert.Matches(new Regex(@"character newPlayer [1-4]: "), fresh);
    }

    [Fact]
    public void SkinButtonOpensTheSkinState()
    {
        try
        {
            var o = w.Do("tap SkinButton");
            // The screen dump is added to the failure message to show where the tap led.
            Assert.True(In(StateManager.SkinUI), o + w.Do("screen"));
            Assert.True(In(StateManager.SkinUI));
            Assert.Contains("SkinUi", w.Log.ToString());
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void StartButtonMatchesEightBotsThatJoinOneByOne()
    {
        try
        {
            // The rank taken before the match bounds each bot's rank. With rank 3 bots must lie in
            // 0 to 12, and with rank 20 in 10 to 21.
            var rank = ScoreManager.Instance.Rank;
            w.Do("tap StartButton");
            Assert.True(In(StateManager.Matching));
            var bots = w.Rule.ActiveEnemies;
            // nameList is a private static field, read by reflection to check that the eight bot
            // names are distinct entries taken from it.
            var names = (string[])typeof(GameRuleController).GetField("nameList", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.Equal(8, bots.Count);
            Assert.Equal(8, bots.Select(b => b.PlayerName).Distinct().Count());
            Assert.All(bots, b =>
            {
                Assert.Contains(b.PlayerName, names);
                Assert.InRange(b.Rank, Math.Max(0, rank - 10), Math.Min(21, rank + 9));
                Assert.NotNull(b.GetComponentInChildren<Model>());
                // Each bot needs its own model and an AI object already set in its AIInputWrapper.
                Assert.NotNull(Private(b.GetComponent<AIInputWrapper>(), "ai"));
            });
            Assert.Equal(rank, P.Rank);
            // Exactly one stage is active for the match.
            Assert.Single(w.Scene.Stages, s => s.gameObject.activeSelf);

            EngineHost.Step();
            // seen collects each new count of joined rows, and shown keeps the screen from the
            // most recent change. Polling ends when CountDown starts, or fails after the limit of
            // 20.
            var seen = new System.Collections.Generic.List<int>();
            var shown = "";
            Assert.True(Until(() =>
            {
                var n = Texts("JoinedName(Clone)").Length;
                if (n > 0 && (seen.Count == 0 || seen[^1] != n)) (seen, shown) = (seen.Append(n).ToList(), w.Do("screen"));
                return In(StateManager.CountDown);
            }, 20));
            // The rows must grow one at a time from 1 to 9: the eight bots and the player. Because
            // the last change is to 9, shown holds every name.
            Assert.Equal(Enumerable.Range(1, 9), seen);
            Assert.All(bots.Append(P), b => Assert.Contains($"{b.PlayerName}  已加入", shown));
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void CountDownDropsTheBotsAndPlacesThePlayerThenGameStartsTwoSecondsLater()
    {
        try
        {
            w.Do("tap StartButton");
            Assert.True(Until(() => In(StateManager.CountDown)));
            // Each bot starts 11 high and within 4 units horizontally of some spawn point; the
            // extra 0.001 leaves room for float rounding.
            var spawns = FieldManager.Instance.currentField.SpawnPoints;
            Assert.All(w.Rule.ActiveEnemies, b =>
            {
                Assert.Equal(11, b.transform.position.y, 3);
                Assert.Contains(spawns, s => new Vector2(s.position.x - b.transform.position.x, s.position.z - b.transform.position.z).magnitude <= 4.001f);
            });
            // Positions are compared through ToString, so they need to match only at the precision
            // the text shows.
            Assert.Equal(new Vector3(0, 10, -15).ToString(), P.transform.position.ToString());
            Assert.True(GameObject("ReadyText").activeInHierarchy);
            Assert.False(GameObject("TitleScene").activeSelf);
            // Of the log lines that start with android, the last must be hideBanner, so the banner
            // requested at the title is hidden once the countdown starts.
            Assert.EndsWith("android: com.jni.CallbackHelper.hideBanner(Home)", w.Log.ToString().Trim().Split('\n').Where(l => l.StartsWith("android")).Last().Trim());

            // A ball of size 0.3 must reach the player within the limit of 1.
            Assert.True(Until(() => P.heldBall, 1));
            Assert.Equal(0.3f, P.heldBall.Size);
            Assert.True(Until(() => In(StateManager.Game)));
            // Started holds when each state began; Game must follow CountDown by 2, to two
            // decimals.
            Assert.Equal(2, w.Started[StateManager.Game] - w.Started[StateManager.CountDown], 2);
            Assert.True(GameObject("GoText").activeInHierarchy);
            Assert.False(GameObject("ReadyText").activeInHierarchy);

            // Every character has a plain name tag, and each bot also has one whose text starts
            // with a marker line.
            var tags = Texts("Name").Select(t => t.text).ToArray();
            Assert.Contains(P.PlayerName, tags);
            Assert.All(w.Rule.ActiveEnemies, b => { Assert.Contains(b.PlayerName, tags); Assert.Contains("▲\n" + b.PlayerName, tags); });
            var camera = w.Scene.Camera.transform;
            // The camera's offset from the player at this moment must still hold after GoText
            // hides, once the rig is enabled.
            var offset = camera.position - P.transform.position;
            w.Do("wait 1.05");
            Assert.False(GameObject("GoText").activeInHierarchy);
            Assert.True(w.Scene.Camera.GetComponent<CameraRig>().enabled);
            Near(offset, camera.position - P.transform.position);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void DraggingSteersThePlayerAndGrowsItsBall()
    {
        try
        {
            w.ToGame(stay: true);
            Assert.True(Until(() => P.heldBall));
            // Along the arena's edge, clear of the bots that stand around its centre.
            var (x, size) = (P.transform.position.x, P.heldBall.Size);
            // A drag to the left must give a unit-length swipe direction. It must also move the
            // player more than 3 units along -x, grow its ball, and turn both the player and the
            // arrow to face -x.
            w.Do("drag -20 0 1");
            Assert.Equal(1, P.GetComponent<SwipeController>().Direction.magnitude, 3);
            Assert.True(P.transform.position.x < x - 3);
            Assert.True(P.heldBall.Size > size);
            Assert.Equal(-1, P.transform.forward.x, 2);
            Assert.Equal(-1, GameObject("Arrow").transform.forward.x, 2);

            // Each new drag follows a release, so it starts from a fresh touch; a downward drag
            // turns both to face -z.
            w.Do("release", "drag 0 -20 0.2");
            Assert.Equal(-1, P.transform.forward.z, 2);
            Assert.Equal(-1, GameObject("Arrow").transform.forward.z, 2);
            // Both axes of a diagonal drag are weakened alike, so the heading stays diagonal.
            w.Do("release", "drag 20 20 1");
            Assert.Equal(P.transform.forward.x, P.transform.forward.z, 2);
            // Releasing ends the drag so that no touch is still held when the title is restored.
            w.Do("release");
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void ReleasingShootsABigEnoughBallOnlyInGame()
    {
        try
        {
            w.Do("tap StartButton");
            Assert.True(Until(() => In(StateManager.CountDown) && P.heldBall));
            var held = P.heldBall;
            // During CountDown even a ball grown with UpdateSize(10) is kept on release, so
            // nothing is shot before the game.
            held.UpdateSize(10);
            w.Do("drag 0 0 0.1", "release");
            Assert.Same(held, P.heldBall);

            w.ToGame(stay: true);
            w.Do("wait 0.6");
            var small = P.heldBall;
            // In the game a ball of size 0.5 is also kept on release, so a shot needs a larger
            // one; UpdateSize(3) below makes it big enough.
            small.Size = 0.5f;
            w.Do("drag 0 0 0.1", "release");
            Assert.Same(small, P.heldBall);

            small.UpdateSize(3);
            // Facing -x, the shot ball must travel more than 2 units along the facing within 0.2
            // and keep growing. The player's next ball arrives 0.45 to 0.6 after the shot.
            P.transform.rotation = Quaternion.Euler(0, -90, 0);
            var from = small.transform.position;
            var grown = small.Size;
            w.Do("drag 0 0 0.05", "release");
            Assert.Null(P.heldBall);
            var shotAt = EngineHost.Time;
            w.Do("wait 0.2");
            Assert.True(Vector3.Dot(small.transform.position - from, P.transform.forward) > 2);
            Assert.True(small.Size > grown);
            Assert.True(Until(() => P.heldBall, 1));
            Assert.InRange(EngineHost.Time - shotAt, 0.45f, 0.6f);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void ABallThatHitsACharacterKnocksItBackAndBreaksItsBall()
    {
        try
        {
            w.ToGame(stay: true);
            Assert.True(Until(() => P.heldBall != null && w.Rule.ActiveEnemies[0].heldBall != null));
            var bot = w.Rule.ActiveEnemies[0];
            var botBall = bot.heldBall;
            // The bot stands 5 units along -x and both face -x, so releasing the size 2 ball sends
            // it at the bot. The hit shows in LastBlowPlayer within the limit of 2.
            bot.transform.position = P.transform.position + new Vector3(-5, 0, 0);
            bot.transform.rotation = P.transform.rotation = Quaternion.Euler(0, -90, 0);
            P.heldBall.Size = 2;
            w.Do("wait 0.05", "release");
            Assert.True(Until(() => bot.LastBlowPlayer == P, 2));
            w.Do("wait 0.05");
            // The knockback pushes the bot faster than 5 along -x, and its held ball is
            // deactivated and replaced with another.
            Assert.True(bot.GetComponent<Rigidbody>().velocity.x < -5);
            Assert.False(botBall.gameObject.activeSelf);
            Assert.NotSame(botBall, bot.heldBall);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void BotsWalkChaseAndShootAndTurnBackAtTheEdge()
    {
        try
        {
            w.ToGame();
            // With ground under one side only, near or further on, a walking bot steers toward that side.
            var edge = w.Rule.ActiveEnemies[0];
            var (ai, start) = (edge.GetComponent<AIInputWrapper>(), edge.transform.position);
            // Direction.x * x < 0 holds only when the new heading points back toward x = 0: at 19
            // it needs Direction.x below 0, and at -24.5 above 0.
            foreach (var x in new[] { 19f, -19f, 24.5f, -24.5f })
            {
                ai.ChangeAI(AIInputWrapper.AiType.RandomWalk);
                edge.transform.position = new Vector3(x, 0, 0);
                edge.transform.rotation = Quaternion.identity;
                ai.Direction = new Vector3(0, 0, 1);
                EngineHost.Step();
                Assert.True(ai.Direction.x * x < 0, $"at {x} it turns to {ai.Direction}");
            }
            // With the bot back at its start, every bot must either be destroyed or have moved
            // more than 0.05 during the wait of 3.
            edge.transform.position = start;
            var bots = w.Rule.ActiveEnemies.ToArray();
            var at = bots.Select(b => b.transform.position).ToArray();
            w.Do("wait 3");
            Assert.All(bots.Zip(at), p => Assert.True(!p.First || (p.First.transform.position - p.Second).magnitude > 0.05f));

            // With every bot set to stay, one bot placed 6 units along +z from the player attacks
            // it. Its ball, grown with UpdateSize(100), must leave its hands within the limit of
            // 20.
            w.Rule.ChangeAllEnemiesAI(AIInputWrapper.AiType.Stay);
            var hunter = w.Rule.ActiveEnemies[0];
            hunter.transform.position = P.transform.position + new Vector3(0, 0, 6);
            hunter.GetComponent<AIInputWrapper>().ChangeAI(AIInputWrapper.AiType.AttackPlayer);
            Assert.True(Until(() => hunter.heldBall));
            var big = hunter.heldBall;
            big.UpdateSize(100);
            Assert.True(Until(() => hunter.heldBall != big, 20));

            var walker = w.Rule.ActiveEnemies[1];
            var input = walker.GetComponent<AIInputWrapper>();
            input.ChangeAI(AIInputWrapper.AiType.RandomWalk);
            // A bot near the +x edge heading +x must turn within one step, so its Direction.x
            // drops below 0.9.
            walker.transform.position = new Vector3(18, 0, 0);
            walker.transform.rotation = Quaternion.Euler(0, 90, 0);
            input.Direction = new Vector3(1, 0, 0);
            EngineHost.Step();
            Assert.True(input.Direction.x < 0.9f);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void AFallenCharacterUsesALifeOrDiesAndItsLastHitterGetsTheKill()
    {
        try
        {
            w.ToGame(stay: true);
            var (victim, saved) = (w.Rule.ActiveEnemies[0], w.Rule.ActiveEnemies[1]);
            // The hit names the player as the one who struck last, so the drop and fall that kill
            // the victim credit the player with the kill.
            victim.OnHitBySnowBall(Vector3.zero, 10, P);
            Drop(victim);
            Fall();
            Assert.True(victim.isDead);
            Assert.DoesNotContain(victim, w.Rule.ActiveEnemies);
            Assert.Contains(victim, ScoreManager.Instance.OrderOfName);
            Assert.Equal(1, P.KillCount);
            // After 0.35 the killer's scale is 1.5 and the screen shows a count of 1. The fallen
            // victim still exists 1.5 later and is gone 0.2 after that, because a destroyed object
            // tests false.
            w.Do("wait 0.35");
            Assert.Equal(1.5f, P.transform.localScale.x, 3);
            Assert.Contains(" 击倒:1", w.Do("screen"));
            w.Do("wait 1.5");
            Assert.True(victim);
            w.Do("wait 0.2");
            Assert.False(victim);

            // With a life left the character survives: the life is spent and the body is held
            // kinematic. Within 2.4 it is released at (0, 4, 0).
            saved.LifeCount = 1;
            Drop(saved);
            Fall();
            Assert.False(saved.isDead);
            Assert.Equal(0, saved.LifeCount);
            Assert.True(saved.GetComponent<Rigidbody>().isKinematic);
            Assert.True(Until(() => !saved.GetComponent<Rigidbody>().isKinematic, 2.4f));
            Assert.Equal(new Vector3(0, 4, 0).ToString(), saved.transform.position.ToString());
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void TheFieldsPartsFlashAndDropOneByOneButTheFirst()
    {
        try
        {
            w.ToGame(stay: true);
            // Child 1 of the field holds the parts. The last part drops first, then the next to
            // last, while the first stays at height 0.
            var parts = FieldManager.Instance.currentField.transform.GetChild(1);
            var (first, last, nextToLast) = (parts.GetChild(0), parts.GetChild(parts.childCount - 1), parts.GetChild(parts.childCount - 2));
            var flashed = false;
            // flashed is OR-ed on every poll, so a flash that ends before the drop still counts; a
            // part has dropped when it sits at y -40.
            Assert.True(Until(() => (flashed |= last.GetComponent<MeshRenderer>().materials[1].color.g < 1) && last.position.y == -40, 6));
            Assert.True(flashed);
            Assert.True(nextToLast.position.y > -40);
            Assert.True(Until(() => nextToLast.position.y == -40, 3.5f));
            Assert.Equal(0, first.position.y);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void LosingShowsTheResultOneSecondLater()
    {
        try
        {
            w.ToGame(stay: true);
            // A dropped player starts LosePlayer, and Result follows about 1 later.
            Drop(P);
            Fall();
            Assert.True(In(StateManager.LosePlayer));
            Assert.True(Until(() => In(StateManager.Result), 2));
            Assert.Equal(1, w.Started[StateManager.Result] - w.Started[StateManager.LosePlayer], 1);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void WinningShowsTheSuccessHeaderAndCrownThenTheResultAndContinueResetsTheGame()
    {
        try
        {
            w.ToGame(stay: true);
            Assert.True(Until(() => P.heldBall));
            var ball = P.heldBall;
            // Dropping every bot leaves the player first, which starts Success.
            foreach (var bot in w.Rule.ActiveEnemies.ToArray()) Drop(bot);
            Fall();
            Assert.True(In(StateManager.Success));
            Assert.Equal(1, ScoreManager.Instance.PlayerOrder);
            var crown = w.Scene.Crown.transform;
            // After 1.05 the header is fully opaque at normal scale and the crown has its full
            // size. The crown keeps turning after that.
            w.Do("wait 1.05");
            Assert.Equal(1, w.Scene.SuccessHeader.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(Vector3.one.ToString(), w.Scene.SuccessHeader.transform.localScale.ToString());
            Assert.Equal(new Vector3(0.8f, 0.35f, 0.8f).ToString(), crown.localScale.ToString());
            var turned = crown.rotation;
            w.Do("wait 0.05");
            Assert.NotEqual(turned, crown.rotation);
            Assert.True(Until(() => In(StateManager.Result), 3));
            // Result follows Success by about 3, and its order header reads 1st.
            Assert.Equal(3, w.Started[StateManager.Result] - w.Started[StateManager.Success], 1);
            EngineHost.Step();
            Assert.Equal("1st", GameObject("OrderHeaderText").GetComponent<Text>().text);

            Assert.True(Until(() => GameObject("ContinueButton").activeInHierarchy));
            // Continue must pass through the Back state to Title. Carriage returns are stripped so
            // that the check holds whatever line endings the output uses.
            var output = w.Do("tap ContinueButton");
            Assert.Contains("state: Back\nstate: Title", output.Replace("\r", ""));
            EngineHost.Step();
            // After the reset only the player is left, with no ball, back at its start position
            // and kinematic. No trails are live and the crown is hidden.
            Assert.Equal(new[] { P }, Live<BallHolderController>());
            Assert.Null(P.heldBall);
            Assert.False(ball.gameObject.activeSelf);
            Assert.Equal(new Vector3(0, 10, -15).ToString(), P.transform.position.ToString());
            Assert.True(P.GetComponent<Rigidbody>().isKinematic);
            Assert.Empty(Live<TrailForPool>());
            Assert.False(crown.gameObject.activeSelf);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void ResultRanksTheDeadShowsExpKillsAndKillerAndSavesTheScore()
    {
        try
        {
            w.ToGame(stay: true);
            // The first bot is killed by the player. The player is then hit by the second bot and
            // dropped, so that bot is named as the killer.
            var (first, killer) = (w.Rule.ActiveEnemies[0], w.Rule.ActiveEnemies[1]);
            first.OnHitBySnowBall(Vector3.zero, 10, P);
            Drop(first);
            Fall();
            P.OnHitBySnowBall(Vector3.zero, 10, killer);
            Drop(P);
            // Exp is read before Result, so the gain can be checked against the saved total.
            var exp = ScoreManager.Instance.Exp;
            Assert.True(Until(() => In(StateManager.Result)));
            EngineHost.Step();
            var order = ScoreManager.Instance.PlayerOrder;
            var gained = ScoreManager.CalcExp(1, order);
            var screen = w.Do("screen");
            Assert.Contains($"text OrderHeaderText: {ResultUI.NumToOrderText(order)}", screen);
            Assert.Contains($"text ExpText: +{gained}", screen);
            Assert.Contains("text KillCount: 1", screen);
            Assert.Contains($"text PlayerKillerName: killed by {killer.PlayerName}", screen);
            Assert.Contains("android: com.jni.CallbackHelper.showInterstitialAd()", w.Log.ToString());
            // Rows fill from the bottom in the order the characters fell; the player's row is marked.
            var rows = GameObject("Orders").transform;
            var fallen = ScoreManager.Instance.OrderOfName.ToArray();
            Assert.Equal(first, fallen[0]);
            // The player's place among the fallen mirrors its order: order 7 of nine gives index
            // 2, the third character to fall.
            Assert.Equal(9 - order, Array.IndexOf(fallen, P));
            // Row 8 - i holds the i-th fallen name in child 3, and rows beyond the number of
            // fallen stay empty. The marked row is row order - 1.
            for (int i = 0; i < 9; i++)
                Assert.Equal(i < fallen.Length ? fallen[i].PlayerName : "", rows.GetChild(8 - i).GetChild(3).GetComponent<Text>().text);
            Assert.Equal("rowPlayer", rows.GetChild(order - 1).GetChild(0).GetComponent<Image>().sprite.name);
            Assert.Equal(Color.white.ToString(), rows.GetChild(8).GetChild(2).GetComponent<Image>().color.ToString());

            Assert.Equal(exp + gained, ScoreManager.Instance.Exp);
            // The rank must fit the new exp: totalRequireExp[Rank - 1] <= Exp <
            // totalRequireExp[Rank], with no lower bound at rank 0.
            Assert.True(ScoreManager.totalRequireExp[ScoreManager.Instance.Rank] > ScoreManager.Instance.Exp);
            Assert.True(ScoreManager.Instance.Rank == 0 || ScoreManager.totalRequireExp[ScoreManager.Instance.Rank - 1] <= ScoreManager.Instance.Exp);
            // A new repository over ObjectStorage.Default reads the store back, so the saved
            // values are checked through the store itself.
            var saved = new KeyValueStoreRepository(ObjectStorage.Default).Get("DefaultKVS");
            Assert.Equal(ScoreManager.Instance.Exp, saved.GetInt("Exp"));
            Assert.Equal(ScoreManager.Instance.Rank, saved.GetInt("Rank"));
            Assert.InRange(ScoreManager.Instance.BestOrder, 1, order);
            Assert.Equal(ScoreManager.Instance.BestOrder, saved.GetInt("BestOrder"));

            // Continue is still hidden at 0.4 and appears by 0.55.
            w.Do("wait 0.4");
            Assert.False(GameObject("ContinueButton").activeInHierarchy);
            w.Do("wait 0.15");
            Assert.True(GameObject("ContinueButton").activeInHierarchy);
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void BackKeyAsksThePluginToExitAndTheRunEnds()
    {
        var (output, exitCode) = Setup.Play(NewFolder(), "key escape", "screen");
        Assert.Equal(0, exitCode);
        Assert.Contains("GameExit\nandroid: com.jni.CallbackHelper.gameExit()", output.Replace("\r", ""));
        Assert.DoesNotContain("screen:", output);
    }

    [Fact]
    public void SettingsAreReadFromTheSnowBallSettingStore()
    {
        // Values come from the settings store: vibration is off and render quality is 2.
        Assert.False(SettingManager.Instance.RPEnableVibration.Value);
        Assert.Equal(2, SettingManager.Instance.RPRenderQuality.Value);
    }

    [Fact]
    public void TheStoreKeepsTypedValuesInItsFileForTheNextStore()
    {
        // Values written through one repository are read back through another on the same storage.
        // A removed key is gone, a missing int gives the passed default 3, and RemoveAll empties
        // the store for later repositories too.
        var storage = new ObjectStorage("jobs", new Folder(NewFolder()));
        var store = new KeyValueStoreRepository(storage).Get("kvs");
        store.Set("int", 7);
        store.Set("float", 1.5f);
        store.Set("name", "Ann");
        store.Set("gone", true);
        store.Remove("gone");
        var again = new KeyValueStoreRepository(storage).Get("kvs");
        Assert.Equal((7, 1.5f, "Ann", false, 3), (again.GetInt("int"), again.GetFloat("float"), again.GetString("name"), again.HasKey("gone"), again.GetInt("none", 3)));
        again.RemoveAll();
        Assert.False(new KeyValueStoreRepository(storage).Get("kvs").HasKey("int"));
    }

    public sealed class Folder : DataPath
    {
        /// <summary>
        /// Gives the storage the folder passed in as its path.
        /// </summary>
        public Folder(string path) { Path = path; }
        public string Path { get; }
    }

    [Fact]
    public void SettingsAssetIsCreatedAndInitialisedOnce()
    {
        // Instance must return the same initialized asset each time, named after its type.
        var asset = SettingsObject<AchievementManager>.Instance;
        Assert.True(asset.IsInitialized);
        Assert.Equal("AchievementManager", asset.name);
        Assert.Same(asset, SettingsObject<AchievementManager>.Instance);
    }

    [Fact]
    public void SkinsAreCopiesWithTrailsThatFollowAndRenew()
    {
        // A new skin takes the player's old one's place, and none of the old one's handlers stay.
        var events = new[] { "OnDead", "OnKillPlayer", "OnJumping", "OnLanding" };
        // Counts the handlers of each private event field. GetInvocationList needs at least one
        // handler in each, since a field with none reads as null.
        int[] Handlers() => events.Select(e => ((Delegate)Private(P, e)).GetInvocationList().Length).ToArray();
        var handlers = Handlers();
        PlayerStateController.Instance.ChangeSkin(SkinManager.Instance.GetSkin(0, 0));
        EngineHost.Step();
        Assert.Equal(handlers, Handlers());

        var skin = SkinManager.Instance.GetSkin(1, 0);
        // GetSkin returns a new copy on each call; colour index 2 of skin 1 is blue and colour
        // index 0 is white.
        Assert.NotSame(skin, SkinManager.Instance.GetSkin(1, 0));
        Assert.Equal(Color.blue.ToString(), SkinManager.Instance.GetSkin(1, 2).GetColor().ToString());
        Assert.Equal(Color.white.ToString(), skin.GetColor().ToString());
        Assert.True(skin.gameObject.activeInHierarchy);
        Assert.NotNull(P.GetComponentInChildren<Model>());
        skin.transform.position = new Vector3(50, 50, 50);
        EngineHost.Step();
        // The skin's first child is the trail anchor, and after one step a live trail sits exactly
        // there.
        var anchor = skin.transform.GetChild(0).position;
        Assert.Contains(Live<TrailForPool>(), t => t.transform.position.ToString() == anchor.ToString());
        try
        {
            w.ToGame(stay: true);
            var before = Live<TrailForPool>().Length;
            var bot = w.Rule.ActiveEnemies[0];
            // A hit of Vector3.up * 300 must add two live trails. Two bots are then killed by the
            // player before its trails are checked, once it has landed with zero vertical
            // velocity.
            P.OnHitBySnowBall(Vector3.up * 300, 10, bot);
            Assert.Equal(before + 2, Live<TrailForPool>().Length);
            foreach (var victim in w.Rule.ActiveEnemies.Skip(1).Take(2).ToArray())
            {
                victim.OnHitBySnowBall(Vector3.zero, 10, P);
                Drop(victim);
                w.Do("wait 0.5");
            }
            Assert.True(Until(() => P.GetComponent<Rigidbody>().velocity.y == 0, 10));
            w.Do("wait 0.1");
            var mine = (System.Collections.Generic.List<TrailForPool>)Private(P.GetComponentInChildren<Model>(), "trails");
            // Each of the player's own trails must be 0.1 × 1.5 wide and last 4.
            Assert.All(mine, t => Assert.Equal(0.1f * 1.5f, t.startWidth, 4));
            Assert.All(mine, t => Assert.Equal(4, t.time));
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void PoolsPreloadAndHandOutTheSameInstancesAgain()
    {
        var pool = PoolManager.Instance.snowballPool;
        // The pools are preloaded: at least 27 snowballs and 36 trails exist before anything is
        // rented.
        Assert.True(EngineHost.Objects.Count(o => o.GetComponent<SnowBall>()) >= 27);
        Assert.True(EngineHost.Objects.Count(o => o.GetComponent<TrailForPool>()) >= 36);
        var count = EngineHost.Objects.Count(o => o.GetComponent<SnowBall>());
        // Rented balls are active and returned ones inactive. Renting again reuses them, so the
        // number of snowballs stays the same.
        var balls = Enumerable.Range(0, 3).Select(_ => pool.Rent()).ToArray();
        Assert.All(balls, b => Assert.True(b.gameObject.activeSelf));
        foreach (var b in balls) pool.Return(b);
        Assert.All(balls, b => Assert.False(b.gameObject.activeSelf));
        Enumerable.Range(0, 3).Select(_ => pool.Rent()).ToList().ForEach(pool.Return);
        Assert.Equal(count, EngineHost.Objects.Count(o => o.GetComponent<SnowBall>()));

        var prefab = new GameObject("Particle");
        prefab.SetActive(false);
        prefab.AddComponent<ParticlePool>().particles = new ParticleSystem[1];
        EngineHost.MakePrefab(prefab);
        prefab.SetActive(true);
        // A pool is built from the prefab's ParticlePool. The effect rented from it plays, is
        // still active at 0.45, and is inactive by 0.55, after its 0.5 run.
        var particles = new ComponentPool<ParticlePool>(null, prefab.GetComponent<ParticlePool>());
        var effect = particles.Rent();
        effect.Play(0.5f, particles, null);
        Assert.True(effect.particles[0].isPlaying);
        w.Do("wait 0.45");
        Assert.True(effect.gameObject.activeSelf);
        w.Do("wait 0.1");
        Assert.False(effect.gameObject.activeSelf);
    }

    [Fact]
    public void TheCameraTakesTheTitleAndGameSettingsAndTheKillCamFollowsTheKiller()
    {
        var camera = w.Scene.Camera;
        // At the title the camera sits at (0, 13, -22) with its rig disabled.
        Assert.Equal(new Vector3(0, 13, -22).ToString(), camera.transform.position.ToString());
        Assert.False(camera.GetComponent<CameraRig>().enabled);
        try
        {
            w.ToGame(stay: true);
            var killer = w.Rule.ActiveEnemies[0];
            P.OnHitBySnowBall(Vector3.zero, 10, killer);
            Drop(P);
            Assert.True(Until(() => In(StateManager.Result)));
            EngineHost.Step();
            // On the result screen after the player's death the rig is enabled. It keeps its
            // offset to the killer when the killer moves 3 along x.
            Assert.True(camera.GetComponent<CameraRig>().enabled);
            var offset = camera.transform.position - killer.transform.position;
            killer.transform.position += new Vector3(3, 0, 0);
            EngineHost.Step();
            Near(offset, camera.transform.position - killer.transform.position);
        }
        finally { w.ToTitle(); }
        // Back at the title, the camera returns to its title position.
        Assert.Equal(new Vector3(0, 13, -22).ToString(), camera.transform.position.ToString());
    }

    [Fact]
    public void EffectButtonsCapSinksWhilePressedAndFingerLoopsInTheTutorial()
    {
        // A button as the scene builds it, not yet pressed (the scene's own are pressed by other tests).
        var button = (EffectButton)typeof(Scene).GetMethod("Effect", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { "NewButton", null });
        EngineHost.Step();
        var cap = button.transform.GetChild(1);
        // Child 1 is the cap: it rests at 50, sinks to 10 while pressed and returns to 50 on
        // release.
        Assert.Equal(50, cap.localPosition.y);
        button.OnPointerDown(new PointerEventData());
        Assert.Equal(10, cap.localPosition.y);
        button.OnPointerUp(new PointerEventData());
        Assert.Equal(50, cap.localPosition.y);
        button.SetColor(Color.white);
        Assert.Equal(new Color(0.8f, 0.8f, 0.93f, 0.93f).ToString(), button.transform.GetChild(0).GetComponent<Image>().color.ToString());
        // The button is destroyed so it does not stay live for later tests.
        UnityEngine.Object.Destroy(button.gameObject);

        try
        {
            w.Do("tap StartButton");
            Assert.True(Until(() => In(StateManager.CountDown)));
            // During the countdown the finger's local position changes on each step.
            var finger = GameObject("Finger").transform;
            var at = finger.localPosition;
            EngineHost.Step();
            Assert.NotEqual(at.ToString(), finger.localPosition.ToString());
        }
        finally { w.ToTitle(); }
    }
}
