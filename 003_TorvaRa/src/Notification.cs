/**
 * Class that stores information about a notification
 **/

using UnityEngine;

/// <summary>
/// Serializable so entries can be defined in the inspector; only DaysTrigger can be changed from
/// code, the other fields are read-only.
/// </summary>
[System.Serializable]
public class Notification
{
	[SerializeField]
	private string internalName;
	[SerializeField]
	private string text;
	[SerializeField]
	private NotificationID id;
	[SerializeField]
	private string userProfile;
	[SerializeField]
	private int daysTrigger;


	public string Text
	{
		get
		{
			return text;
		} // get
	} // Text


	public NotificationID ID
	{
		get
		{
			return id;
		} // get
	} // ID


	public string UserProfile
	{
		get
		{
			return userProfile;
		} // get
	} // UserProfile


	public int DaysTrigger
	{
		get
		{
			return daysTrigger;
		} // get
		set
		{
			daysTrigger = value;
		} // set
	} // DaysTrigger

} // Notification
