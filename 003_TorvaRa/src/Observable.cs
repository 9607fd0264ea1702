/*
 * Wraps a value and raises onValueChanged when a set changes it. Observers attach through
 * AddObserver, or directly through the public delegate. Find uses reflection to reach an
 * observable by a "Type.Member" string, and the implicit conversion lets the wrapper be read as
 * its plain value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// A value that tells its observers when it changes.
/// </summary>
public class Observable<T>
{
    protected T value;

    public Action onValueChanged;

    public Observable()
    {
    }

    public Observable(T value)
    {
        this.value = value;
    }

    /// <summary>
    /// Setting an equal value does not notify.
    /// </summary>
    public T Value
    {
        get { return value; }
        set
        {
            // Uses the type's default equality, so two nulls, or two values that are Equals, raise
            // no notification.
            if (EqualityComparer<T>.Default.Equals(this.value, value))
            {
                return;
            }
            this.value = value;
            if (onValueChanged != null)
            {
                onValueChanged();
            }
        }
    }

    public void AddObserver(Action observer)
    {
        onValueChanged += observer;
    }

    public void RemoveObserver(Action observer)
    {
        onValueChanged -= observer;
    }

    /// <summary>
    /// Finds an observable by "Type.Member", read from the type's static Instance, for example
    /// "PlayerCurrency.Coins".
    /// </summary>
    public static Observable<T> Find(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }

        // Only exactly two parts are accepted. "A.B.C" and "Coins" both return null.
        string[] parts = path.Split('.');
        if (parts.Length != 2)
        {
            return null;
        }

        // Type.GetType with a bare name searches only the calling assembly and the core library.
        Type type = Type.GetType(parts[0]);
        if (type == null)
        {
            return null;
        }

        // FlattenHierarchy lets Find read a static Instance declared on a base class.
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        PropertyInfo instanceProperty = type.GetProperty("Instance", flags);
        // With no Instance property, owner is null, so only static members can be read.
        object owner = instanceProperty != null ? instanceProperty.GetValue(null, null) : null;

        const BindingFlags memberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        PropertyInfo property = type.GetProperty(parts[1], memberFlags);
        if (property != null)
        {
            // GetGetMethod(true) includes non-public getters. A member that is not an
            // Observable<T> yields null through the as cast.
            return property.GetValue(property.GetGetMethod(true).IsStatic ? null : owner, null) as Observable<T>;
        }

        FieldInfo field = type.GetField(parts[1], memberFlags);
        if (field != null)
        {
            return field.GetValue(field.IsStatic ? null : owner) as Observable<T>;
        }

        return null;
    }

    public static implicit operator T(Observable<T> observable)
    {
        return observable.value;
    }

    public override string ToString()
    {
        // A null value prints as an empty string, not as "null".
        return value == null ? string.Empty : value.ToString();
    }
}
