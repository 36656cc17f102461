/*
 * Lists the kinds of localized item: string, game object, audio, texture or invalid.
 */
using UnityEngine;


public enum LocalizedObjectType
{
	STRING,
	GAME_OBJECT,
	AUDIO,
	TEXTURE,
	INVALID
}
