// The rules the game's jobs rest on, through the scene World builds or the plain classes where a rule lives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// A serializable payload holding a string, an int and a list, so each storage check can see
    /// every kind of field survive a save and load through JsonUtility-style public fields.
    /// </summary>
    [Serializable] public class Box { public string text; public int count; public List<int> list; }

    /// <summary>
    /// Gives each instance its own folder under the system temp directory, so a check never reads
    /// files left by another run; the owning check deletes the folder in its finally block.
    /// </summary>
    sealed class TempPath : DataPath
    {
        /// <summary>
        /// The Guid is drawn once per instance, so two TempPath objects never share a folder, while
        /// repeated reads of Path on one instance return the same folder.
        /// </summary>
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "snowball-rules", Guid.NewGuid().ToString());
    }

    /// <summary>
    /// An achievement whose only meaningful state is isUnlocked, taken from the constructor, so
    /// Skin rules can be checked against a locked or unlocked achievement alone.
    /// </summary>
    sealed class Unlockable : AchievementBase
    {
        public Unlockable(bool unlocked) { isUnlocked = unlocked; }
        /// <summary>
        /// These overrides return fixed values and play no part in the Skin checks, which read only
        /// the unlocked flag.
        /// </summary>
        public override bool IsCompleted(int value, string key) => false;
        public override string GetRatioText() => "";
        public override float GetRatio() => 0;
        public override string GetKey(bool refresh = false) => "";
    }

    /// <summary>
    /// Fetches the shared World and fails at once unless the state machine is at Title, the state
    /// the scene checks start from and return to with ToTitle.
    /// </summary>
    static World AtTitle()
    {
        var w = World.Get();
        Assert.True(World.In(StateManager.Title));
        return w;
    }

    // The AI object sits in a private field with no public reader.
    static object Ai(BallHolderController c) =>
        typeof(AIInputWrapper).GetField("ai", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c.GetComponent<AIInputWrapper>());

    static void Kinematic(World w, bool on)
    {
        // The world is shared across checks, so every caller that sets this to true resets it to
        // false in its finally block, or later checks would find frozen bodies.
        w.Player.GetComponent<Rigidbody>().isKinematic = on;
        // Only bots still in ActiveEnemies are touched; a bot that has already left the list keeps
        // whatever setting it had.
        foreach (var b in w.Rule.ActiveEnemies) b.GetComponent<Rigidbody>().isKinematic = on;
    }

    static T Child<T>(Component c, string name)
    {
        // Searches direct children only, not grandchildren; the first child with a matching name
        // wins.
        for (int i = 0; i < c.transform.childCount; i++)
            if (c.transform.GetChild(i).name == name) return c.transform.GetChild(i).GetComponent<T>();
        // A missing child yields default(T), which is null for the component types used here.
        return default;
    }

    /// <summary>
    /// A ShiftTo call whose move is not registered from the current state is ignored: the state
    /// stays put and neither the target's OnStart nor the current state's OnEnd fires.
    /// </summary>
    [Fact]
    public void StateGraphIgnoresUnregisteredMoves()
    {
        var w = AtTitle();
        int results = 0, titleEnds = 0;
        // The using declarations dispose both subscriptions when the method ends, so the counters
        // stop counting before later checks run.
        using var r = StateManager.Result.OnStart.Subscribe(_ => results++);
        using var e = StateManager.Title.OnEnd.Subscribe(_ => titleEnds++);
        try
        {
            // Title to Result and Title to Game are both refused, so the counters must still read
            // zero afterwards.
            StateManager.Instance.ShiftTo(StateManager.Result);
            StateManager.Instance.ShiftTo(StateManager.Game);
            Assert.True(World.In(StateManager.Title));
            Assert.Equal(0, results);
            Assert.Equal(0, titleEnds);

            // Tapping the button is a registered move, so Title ends exactly once.
            w.Do("tap SkinButton");
            Assert.True(World.In(StateManager.SkinUI));
            Assert.Equal(1, titleEnds);
            // From SkinUI, Matching is refused while the move back to Title is accepted.
            StateManager.Instance.ShiftTo(StateManager.Matching);
            Assert.True(World.In(StateManager.SkinUI));
            StateManager.Instance.ShiftTo(StateManager.Title);
            Assert.True(World.In(StateManager.Title));
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void ExpAndRank()
    {
        // Pinned values: no kills in first place gives 110, two kills in third gives 60, one kill
        // in ninth gives 21.
        Assert.Equal(110, ScoreManager.CalcExp(0, 1));
        Assert.Equal(60, ScoreManager.CalcExp(2, 3));
        Assert.Equal(21, ScoreManager.CalcExp(1, 9));
        Assert.Equal(3, ScoreManager.ExpByOrder(7));
        // Eighth and hundredth place give the same 1 exp.
        Assert.Equal(1, ScoreManager.ExpByOrder(8));
        Assert.Equal(1, ScoreManager.ExpByOrder(100));

        var w = AtTitle();
        var score = ScoreManager.Instance;
        try
        {
            w.ToGame();
            World.Drop(w.Player);
            // Losing the player ends the round, which is when this round's exp is worked out.
            Assert.True(World.Until(() => World.In(StateManager.LosePlayer)));
            // gained uses the same formula and inputs as the round itself, so after the round the
            // total should move by exactly this amount.
            int gained = ScoreManager.CalcExp(score.KillPerOneGame, score.PlayerOrder), rank0 = score.Rank;
            // Aims three ranks above the current one, capped at index 20.
            int j = Math.Min(rank0 + 3, 20);
            // Exp has no public setter: put it where this round lands exactly on a threshold several ranks up.
            var exp = (ReactiveProperty<int>)typeof(ScoreManager).GetField("RPExp", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(score);
            // Example: with rank0 5, j is 8; Exp starts at totalRequireExp[8] - gained, so the
            // round adds gained and lands exactly on totalRequireExp[8], which must count as
            // reaching rank 9.
            exp.Value = ScoreManager.totalRequireExp[j] - gained;

            Assert.True(World.Until(() => World.In(StateManager.Result)));
            // On Result, currentExp holds this round's gain, Exp the new total, Rank j + 1 and
            // prevRank the rank before the round.
            Assert.Equal((gained, ScoreManager.totalRequireExp[j], j + 1, rank0), (score.currentExp, score.Exp, score.Rank, score.prevRank));
            var saved = KeyValueStore.Get("DefaultKVS");
            // The new total and rank are persisted under "Exp" and "Rank" in the "DefaultKVS"
            // store.
            Assert.Equal((score.Exp, score.Rank), (saved.GetInt("Exp"), saved.GetInt("Rank")));

            // Each call returns gained * (factor - 1), truncated to int; for example, with gained
            // 21, factor 1.5 gives (int)10.5 = 10, and factor 0.5 gives 0 rather than a negative
            // number. The expected values depend on gained alone, not on earlier calls in the
            // tuple.
            Assert.Equal(((int)(gained * 0.5f), 0, gained, 2 * gained, (int)(gained * 1.5f)),
                (score.AddExtExp(1.5f), score.AddExtExp(0.5f), score.AddExtExp(2f), score.AddExtExp(3f), score.AddExtExp(2.5f)));
        }
        finally { w.ToTitle(); }
    }

    [Fact]
    public void StoreKeepsTypedValuesAndWritesWhenTold()
    {
        var path = new TempPath();
        try
        {
            // ObjectStorage is rooted at the temp path's "kvs" folder, and the "main" store is
            // written to a file named "main" inside it.
            var storage = new ObjectStorage("kvs", path);
            var store = new KeyValueStoreRepository(storage).Get("main");
            var file = Path.Combine(path.Path, "kvs", "main");
            // Other builds a fresh repository and storage on the same folder, so what it reads is
            // what has reached disk, not what is held in memory.
            KeyValueStore Other() => new KeyValueStoreRepository(new ObjectStorage("kvs", path)).Get("main");

            // A missing key returns the supplied default, while Get<T> with no default returns
            // default(T): 0 for int.
            Assert.Equal((7, 1.5f, true, "d", 0), (store.GetInt("no", 7), store.GetFloat("no", 1.5f), store.GetBool("no", true), store.GetString("no", "d"), store.Get<int>("no")));
            // For a class type, the missing key yields null.
            Assert.Null(store.Get<Box>("no"));
            store.Set("text", "abc");
            // A string stored under "text" makes the int, float and bool getters fall back to
            // their defaults rather than convert or throw; Get<int> gives 0, and only Get<string>
            // returns the stored value.
            Assert.Equal((7, 1.5f, true, 0, "abc"), (store.GetInt("text", 7), store.GetFloat("text", 1.5f), store.GetBool("text", true), store.Get<int>("text"), store.Get<string>("text")));

            store.Set("i", 42);
            store.Set("l", 1L << 40);
            store.Set("f", 2.5f);
            store.Set("d", 0.125);
            store.Set("b", true);
            store.Set<short>("s", 7);
            store.Set("box", new Box { text = "snow", count = 3, list = new List<int> { 1, 2 } });
            // Read back through a fresh instance, so every value must have survived the write to
            // disk.
            var loaded = Other();
            Assert.Equal((42, 1L << 40, 2.5f, 0.125, true), (loaded.Get<int>("i"), loaded.Get<long>("l"), loaded.Get<float>("f"), loaded.Get<double>("d"), loaded.Get<bool>("b")));
            Assert.Equal((7, (short)0), (loaded.GetInt("s"), loaded.Get<short>("s")));
            var box = loaded.Get<Box>("box");
            Assert.Equal(("snow", 3), (box.text, box.count));
            // The nested list round-trips with its order kept.
            Assert.Equal(new[] { 1, 2 }, box.list);

            // One write for the whole scope, none inside it.
            var before = File.ReadAllText(file);
            string inside = null;
            // The file is read from inside the scope, before the scope's single write happens.
            store.SetMultiKeysScope(() => { store.Set("m1", 1); store.Set("m2", 2); inside = File.ReadAllText(file); });
            Assert.Equal(before, inside);
            Assert.NotEqual(before, File.ReadAllText(file));
            // Leaving the scope restores AutoSave to its earlier value.
            Assert.True(store.AutoSave);
            Assert.Equal(2, Other().GetInt("m2"));
            before = File.ReadAllText(file);
            // With AutoSave on, each Set outside a scope writes at once.
            store.Set("m3", 3);
            Assert.NotEqual(before, File.ReadAllText(file));

            store.AutoSave = false;
            // With AutoSave off, the scope still writes once at its end, and AutoSave remains off
            // afterwards.
            store.SetMultiKeysScope(() => store.Set("m4", 4));
            Assert.False(store.AutoSave);
            Assert.Equal(4, Other().GetInt("m4"));
            store.Set("m5", 5);
            // A plain Set with AutoSave off stays in memory only, so a fresh reader finds no "m5".
            Assert.False(Other().HasKey("m5"));
            // Turned back on so the remaining steps write on each call.
            store.AutoSave = true;

            // The tuple is evaluated left to right: the first Remove finds the key and returns
            // true, the key is gone from memory and disk, and a second Remove returns false.
            Assert.Equal((true, false, false, false), (store.Remove("m1"), store.HasKey("m1"), Other().HasKey("m1"), store.Remove("m1")));

            var other = Other();
            other.Set("x", 5);
            // A write made through another instance is not seen until this store rereads the file.
            Assert.Equal(0, store.GetInt("x"));
            store.Load();
            // Load replaces the in-memory values with those on disk.
            Assert.Equal(5, store.GetInt("x"));

            store.RemoveAll();
            // RemoveAll deletes the file as well as clearing the keys in memory.
            Assert.False(File.Exists(file));
            Assert.False(store.HasKey("i"));
        }
        finally { if (Directory.Exists(path.Path)) Directory.Delete(path.Path, true); }
    }

    [Fact]
    public void ObjectStorageRoundTripsAndRejectsForeignFiles()
    {
        var path = new TempPath();
        try
        {
            var box = new Box { text = "secret snowman", count = 3 };
            // Every step below runs once encrypted and once plain, each in its own folder.
            foreach (var encrypt in new[] { true, false })
            {
                var dir = encrypt ? "enc" : "plain";
                var s = new ObjectStorage(dir, path) { EncryptData = encrypt };
                var file = Path.Combine(path.Path, dir, "box");
                s.Save("box", box);
                // The payload text shows up in the file only when encryption is off.
                Assert.Equal(!encrypt, File.ReadAllText(file).Contains("secret snowman"));
                var back = s.Load<Box>("box");
                Assert.Equal(("secret snowman", 3), (back.text, back.count));
                var target = new Box();
                // OverWrite fills an existing object in place and returns true when the file is
                // found.
                Assert.True(s.OverWrite("box", target));
                Assert.Equal("secret snowman", target.text);

                // The keyless overloads use the type's full name as the file name.
                s.Save(box);
                Assert.True(File.Exists(Path.Combine(path.Path, dir, typeof(Box).FullName)));
                Assert.Equal(3, s.Load<Box>().count);
                Assert.True(s.Overwrite(new Box()));
                Assert.True(s.Remove<Box>());

                Assert.Null(s.Load<Box>("none"));
                var untouched = new Box { count = 9 };
                // A missing file returns false and leaves the target's fields as they were.
                Assert.False(s.OverWrite("none", untouched));
                Assert.Equal(9, untouched.count);

                // Remove returns true and deletes the file, and a second Remove returns false.
                Assert.Equal((true, false, false), (s.Remove("box"), File.Exists(file), s.Remove("box")));
                Assert.Null(s.Load<Box>("box"));

                s.Save("a", box);
                s.Save("b", box);
                Assert.True(s.RemoveAll());
                // RemoveAll empties the folder but keeps it; Directory.GetFiles would throw if the
                // folder itself were gone.
                Assert.Empty(Directory.GetFiles(Path.Combine(path.Path, dir)));
            }

            // The key derives from the folder name: another instance on "enc" reads it, "other" does not.
            var enc = new ObjectStorage("enc", path);
            var other = new ObjectStorage("other", path);
            enc.Save("box", box);
            // Creates the "other" folder so File.Copy has a destination directory; without it the
            // copy would throw.
            other.InitDir();
            Assert.Equal(3, new ObjectStorage("enc", path).Load<Box>("box").count);
            File.Copy(Path.Combine(path.Path, "enc", "box"), Path.Combine(path.Path, "other", "box"));
            // The copied bytes are refused: Load gives null rather than throwing.
            Assert.Null(other.Load<Box>("box"));
            Assert.False(other.OverWrite("box", new Box()));
            File.WriteAllText(Path.Combine(path.Path, "enc", "plain"), JsonUtility.ToJson(box));
            // An instance left at its default setting refuses a plain JSON file, returning null
            // and leaving the target untouched.
            Assert.Null(enc.Load<Box>("plain"));
            var kept = new Box { count = 9 };
            Assert.False(enc.OverWrite("plain", kept));
            Assert.Equal(9, kept.count);
        }
        finally { if (Directory.Exists(path.Path)) Directory.Delete(path.Path, true); }
    }

    [Fact]
    public void SnowballAgainstSnowball()
    {
        var w = AtTitle();
        var pool = PoolManager.Instance.snowballPool;
        var anchors = new List<GameObject>();
        var balls = new List<SnowBall>();
        // Each ball hangs from its own anchor at height 50, far from the field, with gravity off
        // and no owner, so only the other ball of its pair can touch it.
        SnowBall Ball(float x, float size)
        {
            var anchor = new GameObject("TestAnchor");
            anchor.transform.position = new Vector3(x, 50, 0);
            anchors.Add(anchor);
            var b = pool.Rent();
            b.GetComponent<Rigidbody>().useGravity = false;
            b.Init(null, anchor.transform, size);
            balls.Add(b);
            return b;
        }
        try
        {
            w.ToGame();
            // The rule checked below depends on this setting being on.
            Assert.True(SettingManager.Instance.EnableSnowballBounce);
            // The pairs are one unit apart and 100 units from each other: sizes 1 against 2, then
            // 1 against 1.5.
            SnowBall small = Ball(500, 1), big = Ball(501, 2), a = Ball(600, 1), b = Ball(601, 1.5f);
            EngineHost.Run(0.1f);

            // At a size ratio of 2, the smaller ball is removed and the bigger one stays held,
            // keeping its anchor with gravity still off.
            Assert.False(small.gameObject.activeSelf);
            Assert.True(big.gameObject.activeSelf);
            Assert.Equal(anchors[1].transform, big.HolderAnchor);
            Assert.False(big.GetComponent<Rigidbody>().useGravity);

            // At a size ratio of 1.5, both balls survive, but they are released from their anchors
            // and start to fall.
            foreach (var ball in new[] { a, b })
            {
                Assert.True(ball.gameObject.activeSelf);
                Assert.Null(ball.HolderAnchor);
                Assert.True(ball.GetComponent<Rigidbody>().useGravity);
            }
        }
        finally
        {
            // Only balls still ours: a crashed one may have been rented again by a character.
            foreach (var ball in balls.Where(b => b.gameObject.activeSelf && b.owner == null)) { ball.GetComponent<Rigidbody>().useGravity = false; pool.Return(ball); }
            // Anchors are plain GameObjects created here, so they are destroyed rather than
            // pooled.
            foreach (var anchor in anchors) UnityEngine.Object.Destroy(anchor);
            w.ToTitle();
        }
    }

    [Fact]
    public void SnowballAgainstCharacter()
    {
        var w = AtTitle();
        var pool = PoolManager.Instance.snowballPool;
        var anchor = new GameObject("TestAnchor");
        try
        {
            w.ToGame();
            // A bot with its ball, lifted still into empty air, where nothing else can reach the ball.
            var bot = w.Rule.ActiveEnemies.First();
            // The bot is only useful once it holds a ball to lose.
            Assert.True(World.Until(() => bot.heldBall != null));
            var held = bot.heldBall;
            var body = bot.GetComponent<Rigidbody>();
            body.useGravity = false;
            bot.transform.position = new Vector3(500, 50, 0);
            // Rotation and scale are reset so the anchor's local offset points the same way in
            // world space and the size comparison is against scale 1.
            bot.transform.rotation = Quaternion.identity;
            bot.transform.localScale = Vector3.one;
            var input = bot.GetComponent<AIInputWrapper>();
            // Stay AI with zero direction keeps the bot from moving on its own.
            input.ChangeAI(AIInputWrapper.AiType.Stay);
            input.Direction = Vector3.zero;
            // The anchor rides on the bot, so each ball is placed relative to it.
            anchor.transform.SetParent(bot.transform, false);
            EngineHost.Run(0.1f);
            // Velocity is zeroed after settling, so any later velocity can only come from a hit.
            body.velocity = Vector3.zero;
            var blow = bot.LastBlowPlayer;

            SnowBall Hit(BallHolderController owner, float size)
            {
                // The offset keeps the ball's near edge 0.4 to the bot's left whatever its size:
                // size 1 puts the anchor at -0.9, size 0.35 at -0.575.
                anchor.transform.localPosition = new Vector3(-0.4f - size / 2, 0.5f, 0);
                var ball = pool.Rent();
                ball.GetComponent<Rigidbody>().useGravity = false;
                ball.Init(owner, anchor.transform, size);
                EngineHost.Run(0.1f);
                return ball;
            }

            // Under 40% of the bot's scale, then the bot's own ball: nothing happens to the bot.
            Hit(w.Player, 0.35f);
            Assert.Equal((Vector3.zero, blow, held, true), (body.velocity, bot.LastBlowPlayer, bot.heldBall, held.gameObject.activeSelf));
            var own = Hit(bot, 1);
            // The bot's own ball does not push it either, and stays active.
            Assert.Equal((Vector3.zero, blow, held, true), (body.velocity, bot.LastBlowPlayer, bot.heldBall, own.gameObject.activeSelf));
            pool.Return(own);
            // Returning the ball and stepping once clears it away before the next hit.
            EngineHost.Step();

            var ballOfPlayer = Hit(w.Player, 1);
            Assert.False(ballOfPlayer.gameObject.activeSelf);
            // A full-size ball from the player is used up and pushes the bot to the right, away
            // from the ball, and upward.
            Assert.True(body.velocity.x > 0 && body.velocity.y > 0);
            Assert.Equal(w.Player, bot.LastBlowPlayer);
            Assert.False(held.gameObject.activeSelf);
            // The bot is credited to the player, and its held ball is knocked away and replaced by
            // another one.
            Assert.NotEqual(held, bot.heldBall);
        }
        finally
        {
            UnityEngine.Object.Destroy(anchor);
            w.ToTitle();
        }
    }

    [Fact]
    public void LosingPlayersSwitchTheBots()
    {
        var w = AtTitle();
        try
        {
            // The player falls with bots left: every bot walks at random.
            w.ToGame();
            // Stay AI keeps the bots still until the switch is checked.
            w.Rule.ChangeAllEnemiesAI(AIInputWrapper.AiType.Stay);
            World.Drop(w.Player);
            Assert.True(World.Until(() => World.In(StateManager.LosePlayer)));
            // Eight bots are still in play after the player falls.
            Assert.Equal(8, w.Rule.ActiveEnemies.Count);
            Assert.All(w.Rule.ActiveEnemies, b => Assert.Equal(typeof(AIControllerRandomWalk), Ai(b).GetType()));
            w.ToTitle();

            // Bots fall one by one: two left attack, one left stays and wins, none left is success.
            w.ToGame();
            // Frozen bodies keep anyone from being pushed off while the bots are dropped one by
            // one.
            Kinematic(w, true);
            w.Rule.ChangeAllEnemiesAI(AIInputWrapper.AiType.Stay);
            var bots = w.Rule.ActiveEnemies.ToList();
            for (int i = 0; i < bots.Count; i++)
            {
                World.Drop(bots[i]);
                int left = bots.Count - 1 - i;
                // Waits up to 2 for the dropped bot to leave the active list before checking the
                // AI of those left.
                Assert.True(World.Until(() => w.Rule.ActiveEnemies.Count == left, 2));
                var order = ScoreManager.Instance.OrderOfName.ToList();
                if (left >= 3) Assert.All(w.Rule.ActiveEnemies, b => Assert.IsType<AIControllerStay>(Ai(b)));
                if (left == 2) Assert.All(w.Rule.ActiveEnemies, b => Assert.IsType<AIControllerAttackPlayer>(Ai(b)));
                if (left == 1) Assert.IsType<AIControllerStay>(Ai(bots.Last()));
                // The last bot is recorded in the finishing order once one or no bots remain.
                Assert.Equal(left <= 1, order.Contains(bots.Last()));
                Assert.Equal(left == 0, World.In(StateManager.Success));
            }
            // The final order is the bots in the order they were dropped, followed by the player.
            Assert.Equal(bots.Append(w.Player), ScoreManager.Instance.OrderOfName);
        }
        finally
        {
            Kinematic(w, false);
            w.ToTitle();
        }
    }

    [Fact]
    public void FieldBreaksPartsInTurn()
    {
        var w = AtTitle();
        try
        {
            // One stage in both slots, so the next round opens on the field left while a part drops.
            Scene.Set(FieldManager.Instance, "stages", new[] { w.Scene.Stages[1], w.Scene.Stages[1] });
            var parts = w.Scene.Stages[1].transform.GetChild(1); // "Parts" in Scene.cs
            // n is the index of the last part.
            int n = parts.childCount - 1;
            var all = Enumerable.Range(0, n + 1).Select(parts.GetChild).ToArray();
            w.ToGame();
            World.Drop(w.Player);
            // Waits until the Continue button shows and some part is partway down, between 0 and
            // -40, so the next round starts mid-drop.
            Assert.True(World.Until(() => World.GameObject("ContinueButton").activeInHierarchy && all.Any(p => p.position.y is < -0.01f and > -40)));
            w.Do("tap ContinueButton");
            Scene.Set(FieldManager.Instance, "timeOfOnePlay", 6f); // a short play, as the inspector would set it
            w.ToGame();
            // The new round must reset every part to height 0 with a white second material, even
            // the one that was still falling.
            Assert.All(all, p => Assert.Equal((0f, Color.white), (p.position.y, p.GetComponent<MeshRenderer>().materials[1].color)));
            var t0 = EngineHost.Time;
            Kinematic(w, true); // nobody falls while the field is watched
            // Parts break at a steady pace; for example, with 13 parts, n is 12 and a 6 s play
            // starts one every 0.5 s.
            float every = FieldManager.Instance.TimeOfOnePlay / n;
            // The last three children, in reverse, are the first three to break.
            var part = Enumerable.Range(0, 3).Select(k => parts.GetChild(n - k)).ToArray();
            var y0 = part.Select(p => p.position.y).ToArray();
            var first = parts.GetChild(0).localPosition;
            // Time since t0 when each part starts to flash, starts to fall, and reaches -40; 0
            // means not yet seen.
            float[] flash = new float[3], drop = new float[3], down = new float[3];
            Assert.True(World.Until(() =>
            {
                for (int k = 0; k < 3; k++)
                {
                    // A green channel below 0.99 on the first material marks the start of the
                    // flash.
                    if (flash[k] == 0 && part[k].GetComponent<MeshRenderer>().materials[0].color.g < 0.99f) flash[k] = EngineHost.Time - t0;
                    if (drop[k] == 0 && part[k].position.y < y0[k] - 0.001f) drop[k] = EngineHost.Time - t0;
                    if (down[k] == 0 && part[k].position.y == -40) down[k] = EngineHost.Time - t0;
                }
                return down[2] > 0;
            }, 3 * every + 4));
            for (int k = 0; k < 3; k++)
            {
                // Part k starts to flash at (k + 1) * every, within the frame tolerance allowed
                // here.
                Assert.InRange(flash[k], (k + 1) * every - 0.05f, (k + 1) * every + 0.1f);
                // Each part falls 2.3 to 2.5 s after its flash starts, and reaches -40 about 0.5 s
                // after that.
                Assert.InRange(drop[k] - flash[k], 2.3f, 2.5f);
                Assert.InRange(down[k] - drop[k], 0.45f, 0.55f);
            }
            // Every part but the first is gone 2.9 s after the play time.
            Assert.True(World.Until(() => parts.GetChild(1).position.y == -40, 6 + 3.5f - (EngineHost.Time - t0)));
            // The first part never moves.
            Assert.Equal(first, parts.GetChild(0).localPosition);
        }
        finally
        {
            // Restores the play time and the real stage list so later rounds run normally.
            Scene.Set(FieldManager.Instance, "timeOfOnePlay", 60f);
            Scene.Set(FieldManager.Instance, "stages", w.Scene.Stages);
            Kinematic(w, false);
            w.ToTitle();
        }
    }

    [Fact]
    public void CameraKeepsItsDistanceBySize()
    {
        var w = AtTitle();
        var player = w.Player.transform;
        try
        {
            w.ToGame();
            Kinematic(w, true);
            var camera = w.Scene.Camera.transform;
            // Steps once so the camera can follow, then measures the camera's offset from the
            // player.
            Vector3 Offset() { EngineHost.Step(); return camera.position - player.position; }
            float s = player.localScale.x;
            var near = Offset();
            // The camera sits above and behind the player.
            Assert.True(near.y > 0 && near.z < 0);
            player.position += new Vector3(3, 0, 2);
            // Moving the player leaves the offset unchanged, so the camera follows position, not a
            // fixed point.
            Assert.True((Offset() - near).magnitude < 1e-3f);

            // Scene.cs sets ratioBySize 0.5.
            player.localScale = Vector3.one * 2 * s;
            var far = Offset();
            // The offset scales by (0.2 + 0.5 * size); with s = 1, doubling the size multiplies it
            // by 1.2 / 0.7, about 1.71.
            Assert.True((far - near * ((0.2f + 0.5f * 2 * s) / (0.2f + 0.5f * s))).magnitude < 1e-3f);
            // Restores the original scale before Kinematic is undone.
            player.localScale = Vector3.one * s;
        }
        finally
        {
            Kinematic(w, false);
            w.ToTitle();
        }
    }

    [Fact]
    public void ResultRowsAndRankIcons()
    {
        AtTitle();
        // Indexes are clamped: -1 gives rank0 and int.MaxValue gives rank21.
        Assert.Equal("rank0", RankIcons.Instance.GetImageFromIdx(-1).name);
        Assert.Equal("rank5", RankIcons.Instance.GetImageFromIdx(5).name);
        Assert.Equal("rank21", RankIcons.Instance.GetImageFromIdx(int.MaxValue).name);

        // 11 takes "th", not "st", and 0 gives "0th".
        Assert.Equal(new[] { "1st", "2nd", "3rd", "4th", "11th", "0th" }, new[] { 1, 2, 3, 4, 11, 0 }.Select(ResultUI.NumToOrderText));

        var rows = World.GameObject("Orders").transform;
        for (int i = 0; i < rows.childCount; i++)
        {
            var text = Child<Text>(rows.GetChild(i), "OrderText");
            Assert.Equal(ResultUI.NumToOrderText(i + 1), text.text);
            // Each row shows its place; only the first three have a non-white colour.
            Assert.Equal(i >= 3, text.color.Equals(Color.white));
        }
        var row = rows.GetChild(4).GetComponent<Order>();
        var label = Child<Text>(row, "OrderText");
        try
        {
            row.SetOrder(3, Color.red);
            Assert.Equal(("3rd", Color.red), (label.text, label.color));
            // A colour passed for fourth place or lower is ignored and the text stays white.
            row.SetOrder(4, Color.red);
            Assert.Equal(("4th", Color.white), (label.text, label.color));
        }
        finally { row.SetOrder(5, Color.white); }
    }

    [Fact]
    public void SkinRules()
    {
        var skin = new Skin();
        // A skin with no achievement is default and available, and counts as new until it has been
        // used.
        Assert.True(skin.IsDefault() && skin.IsAvailable() && skin.IsNew());
        skin.IsUsed = true;
        Assert.False(skin.IsNew());

        var locked = new Skin { Achievement = new Unlockable(false) };
        // A locked achievement makes the skin neither default, available nor new.
        Assert.False(locked.IsDefault() || locked.IsAvailable() || locked.IsNew());
        var unlocked = new Skin { Achievement = new Unlockable(true) };
        Assert.False(unlocked.IsDefault());
        // Unlocking makes the skin available and new, but still not default.
        Assert.True(unlocked.IsAvailable() && unlocked.IsNew());

        skin.SetFullName("hat");
        // With no Obj set, the name becomes "NULL".
        Assert.Equal(("hat", "NULL", "hat/NULL"), (skin.Part, skin.Name, skin.FullName));
        // The name comes from the sprite assigned as Obj.
        var red = new Skin { Obj = new Sprite { name = "Red" } };
        red.SetFullName("body");
        Assert.Equal(("body", "Red", "body/Red"), (red.Part, red.Name, red.FullName));
        Assert.Equal("body", Skin.GetPart(red.FullName));
        Assert.Equal("hat", Skin.GetPart("hat"));
        // GetPart returns the text before the first slash, or the whole string when it has no
        // slash.
        Assert.Equal("a", Skin.GetPart("a/b/c"));
    }
}
