/*
 * Abstract ScriptableObject holding an achievement's parameter name, target value and unlocked
 * flag, and leaving the completion check, progress ratio and key to subclasses.
 */
using UnityEngine;

public abstract class AchievementBase : ScriptableObject
{	
	protected string key;

	[SerializeField]protected string paramName;
    public string ParamName { get { return paramName; } internal set { paramName = value; } }

	[SerializeField]protected string howToUnlockText;
	/// <summary>
	/// Falls back to a generated line when no unlock text is set; with Value 5 and paramName
	/// "kills" it returns "5 kills in a game".
	/// </summary>
	public virtual string GetDescription() {
		if(string.IsNullOrEmpty(howToUnlockText)) {
			return string.Format("{0} {1} in a game", Value, paramName);
		}
		return howToUnlockText;
	}

	[SerializeField]protected int value;
	public int Value { get { return value; } }

	[SerializeField]protected bool isUnlocked;
	public virtual bool IsUnlocked { get { return isUnlocked; } }
    
	public abstract bool IsCompleted(int value, string key);

	public abstract string GetRatioText();
	public abstract float GetRatio();

	public abstract string GetKey(bool refresh = false);

    internal void Lock(){
        this.isUnlocked = false;
    }

    internal void Unlock(){
        this.isUnlocked = true;
    }
}
