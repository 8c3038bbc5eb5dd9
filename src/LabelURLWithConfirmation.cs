/*
 * When clicked, reads the URL under the last pointer position on this label and opens it if one
 * exists.
 */
using UnityEngine;

public class LabelURLWithConfirmation : MonoBehaviour
{
	void OnClick()
	{
		UILabel label = GetComponent<UILabel>();
		if(label != null)
		{
			string checkForURL = label.GetUrlAtPosition(UICamera.lastWorldPosition);
			if(!string.IsNullOrEmpty(checkForURL))
			{
				ExternalLinkHelper.OpenCustomURL(checkForURL);
			}
		}
	}
}
