/*
 * Shows one roadmap entry. Activate enables the object, tints it by hue, fills the header,
 * subheader and content labels, builds a bullet column and sets an optional image. Deactivate
 * hides the object again.
 */
using UnityEngine;
using System.Text;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;

public class CIHelperRoadmap : MonoBehaviour
{
    public CIBase baseTintable;
    public UITexture texture;
    public UILabel labelHeader;
    public UILabel labelSubheader;
    public UILabel labelBullets;
    public UILabel labelContent;

    StringBuilder sb = new StringBuilder();

    public void Activate(float hue, string imageKey, string header, string subheader, string content)
    {
        gameObject.SetActive(true);

        baseTintable.OverrideHue(hue, true);

        labelHeader.text = header;
        labelSubheader.text = subheader;
        labelContent.text = content;

        sb.Clear();
        // Adds one bullet per content line, joined by newlines, so three content lines give three
        // bullets on three rows.
        int rowCount = UtilityString.LineCount(content);
        for (int i = 0; i < rowCount; i++)
        {
            if (i > 0)
            {
                sb.Append('\n');
            }
            sb.Append('■');
        }
        labelBullets.text = sb.ToString();

        var tx = DataLinkerUI.GetTexture(imageKey);
        // The texture object is hidden when no texture is found for the key.
        texture.gameObject.SetActive(tx != null);
        if (tx != null)
        {
            texture.mainTexture = tx;
        }
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
