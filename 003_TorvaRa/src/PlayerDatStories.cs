/*
 * Serializable Inspector setting for the cooldown in minutes after a story chain completes,
 * exposed read-only.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerDatStories
{
	[Tooltip( "Cooldown time in minutes after a story chain is complete before the next chain can be triggered." )]
	[SerializeField]
	private float storyCooldownMinutes;
	public float StoryCooldownMinutes => storyCooldownMinutes;
}
