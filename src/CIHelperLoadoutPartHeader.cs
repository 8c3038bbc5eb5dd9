/*
 * Holds references for a part header's labels, icons, frames and buttons. It also holds two
 * configurable positions for the name group, one used for parts and one for subsystems. It has no
 * behavior of its own.
 */
using UnityEngine;

public class CIHelperLoadoutPartHeader : MonoBehaviour
{
	public UIWidget widget;

	public UILabel labelLevel;

	public UILabel labelLevelComparison;

	public UILabel labelSerial;

	public UILabel labelName;

	public UILabel labelSubname;

	public UISprite spriteGroup;

	public CIButton buttonGroup;

	public UISprite spriteFrameRating;

	public UIWidget widgetContext;

	public UILabel labelContext;

	public Transform holderFlippedContext;

	public Transform holderFlipped;

	public GameObject holderUpgrades;

	public UILabel labelUpgrades;

	public UISprite spriteUpgrades;

	public CIButton buttonLevelUpgrade;

	public CIButton buttonHintLevel;

	public CIButton buttonHintSerial;

	public CIButton buttonHintGroup;

	public CIButton buttonHintDeveloper;

	public CIButton buttonFavorite;

	public GameObject holderFavorite;

	/// <summary>
	/// The default positions put the name group at x 280 for parts and at x 228 for subsystems.
	/// </summary>
	public Vector3 nameGroupPositionPart = new Vector3(280f, 0f, 0f);

	public Vector3 nameGroupPositionSubsystem = new Vector3(228f, 0f, 0f);
}
