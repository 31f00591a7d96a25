/*
 * A value type that captures the state needed to reverse one editing action. Each constructor
 * fills only the fields that matter for one kind of action: a plain object, a moved object, a
 * recolored object, a group of drawn lines, a stamp or a text. Every other field gets a fixed
 * default, because a struct constructor must assign every field before it returns.
 */
using UnityEngine;
using UnityEngine.UI;
public struct UndoStackObject
{
	#region Fields
	public GameObject undoObject;
	public UndoAction action;
	public Color prevColor;
	/// <summary>
	/// Together with the line count, this identifies lines that are recorded by name instead of by
	/// object reference.
	/// </summary>
	public string firstPartOfLineName;
	public int numberOfLines;
	public int mandalaPointsUndoCounter;
	public bool isMirrorPencil;
	public Vector3 prevPosition;
	public Vector3 containerScale;
	public Vector2 containerSize;
	public Vector3 flipXY;
	public float prevRotationZ;
	public int sortingOrder;
	public string font;
	public int fontStyle;
	public string text;
	public int isNonLatin;
	public Image chosenFontMotherBackgroundImage;
	#endregion


	#region Constructors
	public UndoStackObject(GameObject undoObject, UndoAction action)
	{
		this.undoObject = undoObject;
		this.action = action;
		prevColor = Color.white;
		prevPosition = new Vector3(0, 0, 0);
		firstPartOfLineName = string.Empty;
		numberOfLines = 0;
		mandalaPointsUndoCounter = 0;
		isMirrorPencil = false;
		containerScale = Vector3.zero;
		containerSize = Vector2.zero;
		// Vector2.one converts to (1, 1, 0), so no flip is recorded by default.
		flipXY = Vector2.one;
		prevRotationZ = 0f;
		sortingOrder = 0;
		font = string.Empty;
		// Defaults to -1 in every constructor except the text one, which copies a real style.
		fontStyle = -1;
		text = string.Empty;
		isNonLatin = 0;
		chosenFontMotherBackgroundImage = null;
	}

	public UndoStackObject(GameObject undoObject, UndoAction action, Vector3 prevPosition)
	{
		this.undoObject = undoObject;
		this.action = action;
		this.prevPosition = prevPosition;
		prevColor = Color.white;
		firstPartOfLineName = string.Empty;
		numberOfLines = 0;
		mandalaPointsUndoCounter = 0;
		isMirrorPencil = false;
		containerScale = Vector3.zero;
		containerSize = Vector2.zero;
		flipXY = Vector2.one;
		prevRotationZ = 0f;
		sortingOrder = 0;
		font = string.Empty;
		fontStyle = -1;
		text = string.Empty;
		isNonLatin = 0;
		chosenFontMotherBackgroundImage = null;

	}

	public UndoStackObject(GameObject undoObject, UndoAction action, Color prevColor)
	{
		this.undoObject = undoObject;
		this.action = action;
		this.prevColor = prevColor;
		prevPosition = new Vector3(0, 0, 0);
		firstPartOfLineName = string.Empty;
		numberOfLines = 0;
		mandalaPointsUndoCounter = 0;
		isMirrorPencil = false;
		containerScale = Vector3.zero;
		containerSize = Vector2.zero;
		flipXY = Vector2.one;
		prevRotationZ = 0f;
		sortingOrder = 0;
		font = string.Empty;
		fontStyle = -1;
		text = string.Empty;
		isNonLatin = 0;
		chosenFontMotherBackgroundImage = null;
	}

	/// <summary>
	/// Line groups have no single GameObject, so undoObject stays null. The lines are found later
	/// by name prefix and count, and the mandala counter and mirror flag travel with them.
	/// </summary>
	public UndoStackObject(UndoAction action, string firstPartOfName, int numberOfLines, int mandalaPointsUndoCounter, bool isMirrored)
	{
		this.undoObject = null;
		this.action = action;
		this.prevColor = Color.white;
		this.prevPosition = new Vector3(0, 0, 0);
		this.firstPartOfLineName = firstPartOfName;
		this.numberOfLines = numberOfLines;
		this.mandalaPointsUndoCounter = mandalaPointsUndoCounter;
		this.isMirrorPencil = isMirrored;
		containerScale = Vector3.zero;
		containerSize = Vector2.zero;
		flipXY = Vector2.one;
		prevRotationZ = 0f;
		sortingOrder = 0;
		font = string.Empty;
		fontStyle = -1;
		text = string.Empty;
		isNonLatin = 0;
		chosenFontMotherBackgroundImage = null;
	}

	/// <summary>
	/// Copies the stamp's transform snapshot: position, scale, size, flip, rotation and sorting
	/// order. The color stays white because stamps don't record one here.
	/// </summary>
	public UndoStackObject(GameObject undoObject, UndoAction action, StampUndoStackObject stampUndoStackObject)
	{
		this.undoObject = undoObject;
		this.action = action;
		prevColor = Color.white;
		firstPartOfLineName = string.Empty;
		numberOfLines = 0;
		mandalaPointsUndoCounter = 0;
		isMirrorPencil = false;
		font = string.Empty;
		fontStyle = -1;
		text = string.Empty;
		isNonLatin = 0;
		chosenFontMotherBackgroundImage = null;
		this.prevPosition = stampUndoStackObject.position;
		this.containerScale = stampUndoStackObject.containerScale;
		this.containerSize = stampUndoStackObject.containerSize;
		this.flipXY = stampUndoStackObject.flipXY;
		this.prevRotationZ = stampUndoStackObject.prevRotationZ;
		this.sortingOrder = stampUndoStackObject.sortOrder;
	}

	/// <summary>
	/// Copies the text snapshot, including color, font, style, content and background image. Unlike
	/// every other constructor, it stores flipXY as the zero vector.
	/// </summary>
	public UndoStackObject(GameObject undoObject, UndoAction action, TextUndoStackObject textUndoStackObject)
	{
		this.undoObject = undoObject;
		this.action = action;
		firstPartOfLineName = string.Empty;
		numberOfLines = 0;
		mandalaPointsUndoCounter = 0;
		isMirrorPencil = false;
		flipXY = Vector3.zero;
		this.prevPosition = textUndoStackObject.position;
		this.containerScale = textUndoStackObject.containerScale;
		this.containerSize = textUndoStackObject.containerSize;
		this.prevRotationZ = textUndoStackObject.prevRotationZ;
		this.prevColor = textUndoStackObject.prevColor;
		this.font = textUndoStackObject.font;
		this.fontStyle = textUndoStackObject.fontStyle;
		this.text = textUndoStackObject.text;
		isNonLatin = textUndoStackObject.isNonLatin;
		this.chosenFontMotherBackgroundImage = textUndoStackObject.chosenFontMotherBackgroundImage;
		this.sortingOrder = textUndoStackObject.sortingOrder;
	}
	#endregion
}
