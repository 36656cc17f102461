/*
 * Styles the attached iGUI label once, at Start, according to one of several inspector flags. Each
 * flag picks a dynamic font size and a label height, which go to setDynamicFontSize and setHeight.
 * Flags are checked in a fixed order and the first one set wins, so setting two flags has the
 * effect of the earlier one only. With no flag set, Start logs a message and leaves the label
 * alone. It also runs in edit mode.
 */
using UnityEngine;
using iGUI;

[ExecuteInEditMode]
public class GlobalFontStyles : MonoBehaviour {

	private iGUILabel lblToStyle;
	/// <summary>
	/// Start checks these in its own order, not declaration order: largeButton comes after the
	/// three darkArea flags, and settingLabel and blockHeading come last.
	/// </summary>
	public bool h1;
	public bool h2;
	public bool h3;
	public bool p;
	public bool caption;
	public bool largeButton;
	public bool darkAreaLabel;
	public bool darkAreaCount;
	public bool darkAreaCountNoLabel;
	public bool socialTileName;
	public bool socialTileTitle;
	public bool socialTileTodayWeek;
	public bool socialTileStats;

	public bool settingLabel;
	public bool blockHeading;

	//H1
	private float h1DynamicFontSize = 1.0f;
	/// <summary>
	/// Each style has two values: the DynamicFontSize one goes to setDynamicFontSize and the
	/// DefaultContainerSize one to setHeight.
	/// </summary>
	private float h1DefaultContainerSize = 0.1f;

	//H2
	private float h2DynamicFontSize = 0.35f;
	private float h2DefaultContainerSize = 0.1f;

	//H3
	private float h3DynamicFontSize = 0.75f;
	private float h3DefaultContainerSize = 0.05f;

	//P
	private float pDynamicFontSize = 1.0f;
	private float pDefaultContainerSize = 1f;

	//Caption
	private float captionDynamicFontSize = 1.0f;
	private float captionDefaultContainerSize = 0.03f;

	//darkAreaLabel
	private float darkAreaLabelDynamicFontSize = 0.75f;
	private float darkAreaLabelDefaultContainerSize = 0.35f;

	//darkAreaCount
	private float darkAreaCountDynamicFontSize = 0.9f;
	private float darkAreaCountDefaultContainerSize = 0.65f;

	//darkAreaCountNoLabel
	private float darkAreaCountNoLabelDynamicFontSize = 0.75f;
	private float darkAreaCountNoLabelDefaultContainerSize = 1.0f;

	//largeButton
	private float largeButtonDynamicFontSize = 0.3f;
	private float largeButtonDefaultContainerSize = 1.0f;

	//Setting Label
	private float settingLabelDynamicFontSize = 0.3f;
	private float settingLabelDefaultContainerSize = 1.0f;
	/// <summary>
	/// Only when true does Start force LowerCenter alignment after sizing; while false, the label
	/// keeps its own alignment.
	/// </summary>
	private bool alignmentOverrideLowerCenter = false;

	//blockHeading
	private float blockHeadingDynamicFontSize = 0.3f;
	private float blockHeadingDefaultContainerSize = 1.0f;

	//socialTileName
	private float socialTileNameDynamicFontSize = 0.55f;
	private float socialTileNameDefaultContainerSize = 0.55f;

	//socialTileTitle
	private float socialTileTitleDynamicFontSize = 0.9f;
	private float socialTileTitleDefaultContainerSize = 0.3f;

	//socialTileTodayWeek
	private float socialTileTodayWeekDynamicFontSize = 0.45f;
	private float socialTileTodayWeekDefaultContainerSize = 0.4f;

	//socialTileStats
	private float socialTileStatsDynamicFontSize = 0.5f;
	private float socialTileStatsDefaultContainerSize = 0.6f;

	/// <summary>
	/// Set by Start from the first matching flag and read only within that same call.
	/// </summary>
	float selectedFontSize;
	float selectedLabelHeight;

	/// <summary>
	/// Runs once per component, so changing a flag afterwards does not restyle the label. Example:
	/// with h2 and caption both checked, h2 matches first, so the label gets font size 0.35 and
	/// height 0.1.
	/// </summary>
	void Start () {

		//Assign values based on checkboxes
		if (h1) {
			selectedFontSize = h1DynamicFontSize;
			selectedLabelHeight = h1DefaultContainerSize;
		} else if (h2) {
			selectedFontSize = h2DynamicFontSize;
			selectedLabelHeight = h2DefaultContainerSize;
		} else if (h3) {
			selectedFontSize = h3DynamicFontSize;
			selectedLabelHeight = h3DefaultContainerSize;
		} else if (p) {
			selectedFontSize = pDynamicFontSize;
			selectedLabelHeight = pDefaultContainerSize;
		} else if (caption) {
			selectedFontSize = captionDynamicFontSize;
			selectedLabelHeight = captionDefaultContainerSize;
		} else if (darkAreaLabel) {
			selectedFontSize = darkAreaLabelDynamicFontSize;
			selectedLabelHeight = darkAreaLabelDefaultContainerSize;
		} else if (darkAreaCount) {
			selectedFontSize = darkAreaCountDynamicFontSize;
			selectedLabelHeight = darkAreaCountDefaultContainerSize;
		} else if (darkAreaCountNoLabel) {
			selectedFontSize = darkAreaCountNoLabelDynamicFontSize;
			selectedLabelHeight = darkAreaCountNoLabelDefaultContainerSize;
		} else if (largeButton) {
			selectedFontSize = largeButtonDynamicFontSize;
			selectedLabelHeight = largeButtonDefaultContainerSize;
		} else if (socialTileName) {
			selectedFontSize = socialTileNameDynamicFontSize;
			selectedLabelHeight = socialTileNameDefaultContainerSize;
		} else if (socialTileTitle) {
			selectedFontSize = socialTileTitleDynamicFontSize;
			selectedLabelHeight = socialTileTitleDefaultContainerSize;
		} else if (socialTileTodayWeek) {
			selectedFontSize = socialTileTodayWeekDynamicFontSize;
			selectedLabelHeight = socialTileTodayWeekDefaultContainerSize;
		} else if (socialTileStats) {
			selectedFontSize = socialTileStatsDynamicFontSize;
			selectedLabelHeight = socialTileStatsDefaultContainerSize;
		} else if (settingLabel) {
			selectedFontSize = settingLabelDynamicFontSize;
			selectedLabelHeight = settingLabelDefaultContainerSize;
		} else if (blockHeading) {
			selectedFontSize = blockHeadingDynamicFontSize;
			selectedLabelHeight = blockHeadingDefaultContainerSize;
		}
		else 
		{
			// With no flag set, the label is left as it is.
			Debug.Log("No style was specified on the label.");
			// Returning here skips GetComponent and the setters, so an unstyled label stays
			// exactly as it was.
			return;
		}

		//Assign specified values to iGUILabel
		try {
			// Without an iGUILabel on this object, this yields null and the next call throws,
			// which the catch turns into the logged error.
			lblToStyle = this.GetComponent<iGUILabel>();        
			lblToStyle.setDynamicFontSize(selectedFontSize);
			lblToStyle.setHeight(selectedLabelHeight);
			if (alignmentOverrideLowerCenter == true) {
				Debug.Log("Overrwrote alignment of label to Lower Center");
				lblToStyle.style.alignment = TextAnchor.LowerCenter;
			}
		} catch {
			// Any exception in the block lands here, including one from the second setter after
			// the first has run, so the label may end up partly styled.
			Debug.LogError("Something went wrong trying to assign a style to the label");
		}

	}

}
