using System;
using System.Collections.Generic;
using TorvaRa;

/// <summary>
/// Observable preference.
/// </summary>
/// <seealso cref="Observable{T}" />
public abstract class ObservablePref<T> : Observable<T>
{
	#region Protected Fields

	/// <summary>
	/// preference key
	/// </summary>
	protected string key;

	#endregion

	#region Constructors and Destructor

	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePref{T}"/> class.
	/// </summary>
	public ObservablePref(){
		
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePref{T}"/> class.
	/// </summary>
	/// <param name="key">Preference key.</param>
	/// <param name="defaultValue">Default value.</param>
	public ObservablePref(string key, T defaultValue = default(T))
	{
		Initialize(key, defaultValue);
	}
	
	#endregion
	
	#region Methods

	/// <summary>
	/// Call once: each call hooks SavePref again and adds another key listener that is never
	/// removed.
	/// </summary>
	public void Initialize(string key, T defaultValue = default(T))
	{
		this.key = key;
		// Set first so LoadPref falls back to it when the key is absent.
		this.value = defaultValue;
		LoadPref();
		// Hooked after the first load, so that load is not written straight back.
		onValueChanged += SavePref;

		// Any key change reloads this value, whatever keys are listed.
		MKPlayerPrefs.AddKeyChangeListener( (List<string> keys) => LoadPref());

	}

	/// <summary>
	/// Writes the current value even when it has not changed.
	/// </summary>
	public void Save()
	{
		SavePref();
	}

	/// <summary>
	/// Gets the value from Player Preference.
	/// </summary>
	protected abstract void LoadPref();
	
	/// <summary>
	/// Sets the current value to Player Preference
	/// </summary>
	protected abstract void SavePref();
	
	#endregion
}

/// <summary>
/// Player Preference Int variable.
/// </summary>
/// <seealso cref="ObservablePref{int}"/>
public class ObservablePrefInt : ObservablePref<int>
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefInt"/> class.
	/// </summary>
	public ObservablePrefInt() {}

	public ObservablePrefInt(string key, int defaultValue = 0) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		// The current value is the fallback, so a missing key keeps the default.
		Value = MKPlayerPrefs.GetInt(key, value);
	}
	
	protected override void SavePref()
	{
		MKPlayerPrefs.SetInt(key, value);
	}
	
	#endregion
}

/// <summary>
/// Player Preference Bool variable.
/// </summary>
/// <seealso cref="ObservablePref{bool}"/>
public class ObservablePrefBool : ObservablePref<bool>
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefBool"/> class.
	/// </summary>
	public ObservablePrefBool() {  }

	public ObservablePrefBool(string key, bool defaultValue = false) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		Value = MKPlayerPrefs.GetBool(key, value);
	}
	
	protected override void SavePref()
	{
		MKPlayerPrefs.SetBool(key, value);
	}
	
	#endregion
}

/// <summary>
/// Player Preference Float variable.
/// </summary>
/// <seealso cref="ObservablePref{float}"/>
public class ObservablePrefFloat : ObservablePref<float>
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefFloat"/> class.
	/// </summary>
	public ObservablePrefFloat() {  }

	public ObservablePrefFloat(string key, float defaultValue = 0.0f) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		Value = MKPlayerPrefs.GetFloat(key, value);
	}
	
	protected override void SavePref()
	{
		MKPlayerPrefs.SetFloat(key, value);
	}
	
	#endregion
}

/// <summary>
/// Player Preference String variable.
/// </summary>
/// <seealso cref="ObservablePref{string}"/>
public class ObservablePrefString : ObservablePref<string>
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefString"/> class.
	/// </summary>
	public ObservablePrefString() {  }

	/// <summary>
	/// With no default the value starts null.
	/// </summary>
	public ObservablePrefString(string key, string defaultValue = null) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		Value = MKPlayerPrefs.GetString(key, value);
	}
	
	protected override void SavePref()
	{
		MKPlayerPrefs.SetString(key, value);
	}
	
	#endregion
}

/// <summary>
/// Player Preference DataTime variable.
/// </summary>
/// <seealso cref="ObservablePref{DateTime}"/>
public class ObservablePrefDateTime : ObservablePref<DateTime>
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefDateTime"/> class.
	/// </summary>
	public ObservablePrefDateTime() {  }

	public ObservablePrefDateTime(string key, DateTime defaultValue = default(DateTime)) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		Value = MKPlayerPrefs.GetDate(key, value);
	}
	
	protected override void SavePref()
	{
		MKPlayerPrefs.SetDate(key, value);
	}
	
	#endregion
}

/// <summary>
/// Player Preference Enum variable.
/// </summary>
/// <seealso cref="ObservablePref{Enum}"/>
public class ObservablePrefEnum<T> : ObservablePref<T> where T : struct, IConvertible
{
	#region Constructors and Destructor
	
	/// <summary>
	/// Initializes a new instance of the <see cref="ObservablePrefEnum{T}"/> class.
	/// </summary>
	public ObservablePrefEnum() {  }

	public ObservablePrefEnum(string key, T defaultValue = default(T)) : base(key, defaultValue)
	{
	}
	
	#endregion
	
	#region Methods
	
	protected override void LoadPref()
	{
		try
		{
			// Stored as the member name; an unknown or renamed name throws and the catch keeps the
			// current value.
			Value = (T)Enum.Parse(typeof(T), MKPlayerPrefs.GetString(key, value.ToString()));
		}
		catch
		{
			Value = value;
		}
	}
	
	protected override void SavePref()
	{
		// Saved by name, so reordering enum members keeps saved values but renaming loses them.
		MKPlayerPrefs.SetString(key, value.ToString());
	}
	
	#endregion
}
