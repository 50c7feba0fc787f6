/*
 * Enums for spreadsheet import update modes and localized term asset types.
 */
namespace I2.Loc
{
	using UnityEngine;

	public enum eSpreadsheetUpdateMode
	{
		None = 0,
		Replace = 1,
		Merge = 2,
		AddNewTerms = 3,
	}

	public enum eTermType
	{
		Text       = 0,
		Font       = 1,
		Texture    = 2,
		AudioClip  = 3,
		GameObject = 4,
		/// <summary>
		/// Implicit values continue from 4, so Sprite is 5 and Object is 10.
		/// </summary>
		Sprite,
		Material,
		UIAtlas,
		UIFont,
		TextMeshPFont,
		Object,
	}
}
