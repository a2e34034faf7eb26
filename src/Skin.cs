/*
 * Holds one skin's object, thumbnail and optional unlocking achievement, and derives its name and
 * availability from them.
 */
using System;

using UnityEngine;

public class Skin{
    public AchievementBase Achievement;

    public UnityEngine.Object Obj;

    public Sprite Thumbnail;

    public string FullName { get; private set; }

    public string Name { get; private set; }

    public string Part { get; private set; }

    public bool IsSelected { get; set; }

    public bool IsUsed { get; set; }

    public void SetFullName(string part)
    {
        this.Part = part;
        // A missing object gives the name NULL, so FullName becomes part/NULL.
        this.Name = !Obj ? "NULL" : Obj.name;
        this.FullName = string.Format("{0}/{1}", this.Part, this.Name);
    }

    public static string GetPart(string name)
    {
        // Returns the text before the first slash, which reverses SetFullName's format; a name
        // without a slash comes back whole.
        return name.Split('/')[0];
    }

    public bool IsDefault()
    {
        return this.Achievement == null;
    }

    public bool IsAvailable()
    {
        return IsDefault() || this.Achievement.IsUnlocked;
    }

    public bool IsNew()
    {
        return IsAvailable() && !IsUsed;
    }
}
