/*
 * Shows a category's name on its button, and opens that category when the button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class CategoryThumbnail : MonoBehaviour {

	[SerializeField]
	Text textField;

	[SerializeField]
	private string categoryName;

	public string CategoryName {
		get {
			return categoryName;
		}
		set {
			this.categoryName = value;
			textField.text = value;
		}
	}

	public void OpenCategory (){
		InitColoringpageIndex.instance.OpenCategory(categoryName);
	}
}
