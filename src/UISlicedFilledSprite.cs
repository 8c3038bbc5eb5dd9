/*
 * An NGUI sprite that draws a nine-slice image and also cuts it horizontally by fillAmount. OnFill
 * resolves the atlas sprite and converts its outer rect and its border-inset inner rect to texture
 * coordinates. SlicedFill then splits the fill across the left border, the centre and the right
 * border, and appends one quad for each visible cell. drawingDimensions applies pivot, padding and
 * flip, and keeps the rectangle at least as wide and tall as the scaled borders. The vertical axis
 * is never cut.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISlicedFilledSprite : UISprite
{
	public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols)
	{
		Texture mainTexture = this.mainTexture;

		if (mainTexture == null)
		{
			return;
		}

		if ((object)mSprite == null)
		{
			mSprite = base.atlas.GetSprite(base.spriteName);
		}

		if ((object)mSprite == null)
		{
			return;
		}

		// Atlas pixel rectangles: the whole sprite, and the same area with the four borders
		// removed. They are passed on as the outer and inner UV rects.
		Rect vertRect = new Rect((float)this.mSprite.x, (float)this.mSprite.y, (float)this.mSprite.width, (float)this.mSprite.height);
		Rect uvRect = new Rect((float)(this.mSprite.x + this.mSprite.borderLeft), (float)(this.mSprite.y + this.mSprite.borderTop), (float)(this.mSprite.width - this.mSprite.borderLeft - this.mSprite.borderRight), (float)(this.mSprite.height - this.mSprite.borderBottom - this.mSprite.borderTop));

		vertRect = NGUIMath.ConvertToTexCoords(vertRect, mainTexture.width, mainTexture.height);
		uvRect = NGUIMath.ConvertToTexCoords(uvRect, mainTexture.width, mainTexture.height);

		// Recorded so onPostFill knows where this sprite's vertices start in the shared lists.
		int startIndex = verts.Count;

		SlicedFill(verts, uvs, cols, vertRect, uvRect);

		if (onPostFill != null)
			onPostFill(this, startIndex, verts, uvs, cols);
	}

    public override Vector4 drawingDimensions
    {
	    get
	    {
		    Vector2 pivotOffset = base.pivotOffset;
		    // Example: width 100 with pivot x 0.5 gives left -50 and right 50.
		    float drawingLeft = -pivotOffset.x * mWidth;
		    float drawingBottom = -pivotOffset.y * mHeight;
		    float drawingRight = drawingLeft + mWidth;
		    float drawingTop = drawingBottom + mHeight;

		    if ((GetAtlasSprite() != null) && (mType != Type.Tiled))
		    {
			    int padLeft = mSprite.paddingLeft;
			    int padBottom = mSprite.paddingBottom;
			    int padRight = mSprite.paddingRight;
			    int padTop = mSprite.paddingTop;

			    float paddingToPixelsWidth = 1f;
			    float paddingToPixelsHeight = 1f;

			    // A horizontal flip swaps which padding trims which side, so the mirrored art
			    // stays aligned.
			    if ((mFlip == Flip.Horizontally) || (mFlip == Flip.Both))
			    {
				    drawingLeft += padRight * paddingToPixelsWidth;
				    drawingRight -= padLeft * paddingToPixelsWidth;
			    }
			    else
			    {
				    drawingLeft += padLeft * paddingToPixelsWidth;
				    drawingRight -= padRight * paddingToPixelsWidth;
			    }

			    if ((mFlip == Flip.Vertically) || (mFlip == Flip.Both))
			    {
				    drawingBottom += padTop * paddingToPixelsHeight;
				    drawingTop -= padBottom * paddingToPixelsHeight;
			    }
			    else
			    {
				    drawingBottom += padBottom * paddingToPixelsHeight;
				    drawingTop -= padTop * paddingToPixelsHeight;
			    }
		    }

		    Vector4 borderScaled = (border * pixelSize);
		    
		    // Total horizontal and vertical border size, used as the minimum extent below.
		    float calleft = borderScaled.x + borderScaled.z;
		    float calbot = borderScaled.y + borderScaled.w;

		    // The lerp keeps the region from collapsing past the borders. Example: left -50, right
		    // 50, borders 10+10, region x 0.5 gives lerp(-50, 30, 0.5) = -10. A region z of 0
		    // gives a right edge of -30, never below left plus both borders.
		    float left = Mathf.Lerp(drawingLeft, drawingRight - calleft, mDrawRegion.x);
		    float bottom = Mathf.Lerp(drawingBottom, drawingTop - calbot, mDrawRegion.y);
		    float right = Mathf.Lerp(drawingLeft + calleft, drawingRight, mDrawRegion.z);
		    float top = Mathf.Lerp(drawingBottom + calbot, drawingTop, mDrawRegion.w);
		    
		    return new Vector4(left, bottom, right, top);
	    }
    }
    
    /// <summary>
    /// Filled fraction of a section; a zero-sized section counts as full once reached.
    /// </summary>
    static float FillFraction(float amount, float size)
    {
	    // Example: amount 0.3 with size 0.2 gives 1; a negative amount gives 0; a zero size with
	    // amount 0.1 gives 1.
	    return size != 0f ? Mathf.Clamp01(amount / size) : (amount > 0f ? 1f : 0f);
    }

    void SlicedFill (List<Vector3>    verts, 
                    List<Vector2>    uvs, 
                    List<Color>        cols, 
                    Rect            mOuterUV, 
                    Rect            mInnerUV)
    {
	    Vector4 borderScaled = border * pixelSize;
	    Color32   c = drawingColor;
	    Vector4 v = drawingDimensions;
	    float currentFillAmount = fillAmount;
	    // Fractions of the widget width. Example: width 100 with borders of 10 gives 0.1, 0.1 and
	    // a centre of 0.8.
	    float pctBorderLeft = borderScaled.x / mWidth;
	    float pctBorderRight = borderScaled.z / mWidth;
	    float pctCenter = 1f - (pctBorderLeft + pctBorderRight);
	    float[] vertexFillUpper;
	    if (!mInvert)
	    {
		    // The fill runs left to right. Example: fill 0.5 gives fractions [1, 0.4/0.8 = 0.5,
		    // 0].
		    vertexFillUpper = new[]
		    {
			    FillFraction(currentFillAmount, pctBorderLeft),
			    FillFraction(currentFillAmount - pctBorderLeft, pctCenter),
			    FillFraction(currentFillAmount - pctBorderLeft - pctCenter, pctBorderRight),
		    };
		    UIBasicSprite.mTempPos[0].x = v.x;
		    UIBasicSprite.mTempPos[1].x = v.x + borderScaled.x * vertexFillUpper[0];
		    // Continuing the example with v.x -50 and v.z 50: pos1 -40 and pos2 -40 + 80 * 0.5 =
		    // 0. The right column has no fill, so it is skipped.
		    UIBasicSprite.mTempPos[2].x = UIBasicSprite.mTempPos[1].x + (v.z - v.x - borderScaled.x - borderScaled.z) * vertexFillUpper[1];
		    // The right border's right edge starts at the inner edge and grows to v.z as its
		    // fraction rises to 1.
		    UIBasicSprite.mTempPos[3].x = v.z - borderScaled.z * (1f - vertexFillUpper[2]);
		    UIBasicSprite.mTempUVs[0].x = mOuterUV.xMin;
		    UIBasicSprite.mTempUVs[1].x = mOuterUV.xMin + (mInnerUV.xMin - mOuterUV.xMin) * vertexFillUpper[0];
		    // The centre's right UV stays at the inner edge, so the whole centre texture is
		    // squeezed into the filled width rather than cropped.
		    UIBasicSprite.mTempUVs[2].x = mInnerUV.xMax;
		    UIBasicSprite.mTempUVs[3].x = mInnerUV.xMax + (mOuterUV.xMax - mInnerUV.xMax) * vertexFillUpper[2];
	    }
	    else
	    {
		    // The inverted mirror image: the fill starts from the right border and moves left, and
		    // each column's edge is placed from the right.
		    vertexFillUpper = new[]
		    {
			    FillFraction(currentFillAmount - pctBorderRight - pctCenter, pctBorderLeft),
			    FillFraction(currentFillAmount - pctBorderRight, pctCenter),
			    FillFraction(currentFillAmount, pctBorderRight),
		    };
		    UIBasicSprite.mTempPos[3].x = v.z;
		    UIBasicSprite.mTempPos[2].x = v.z - borderScaled.z * vertexFillUpper[2];
		    UIBasicSprite.mTempPos[1].x = UIBasicSprite.mTempPos[2].x - (v.z - v.x - borderScaled.x - borderScaled.z) * vertexFillUpper[1];
		    UIBasicSprite.mTempPos[0].x = v.x + borderScaled.x * (1f - vertexFillUpper[0]);
		    UIBasicSprite.mTempUVs[3].x = mOuterUV.xMax;
		    UIBasicSprite.mTempUVs[2].x = mOuterUV.xMax - (mOuterUV.xMax - mInnerUV.xMax) * vertexFillUpper[2];
		    UIBasicSprite.mTempUVs[1].x = mInnerUV.xMin;
		    UIBasicSprite.mTempUVs[0].x = mInnerUV.xMin - (mInnerUV.xMin - mOuterUV.xMin) * vertexFillUpper[0];
	    }
	    // Rows always span the full height: bottom border, middle, top border.
	    UIBasicSprite.mTempPos[0].y = v.y;
	    UIBasicSprite.mTempPos[1].y = UIBasicSprite.mTempPos[0].y + borderScaled.y;
	    UIBasicSprite.mTempPos[3].y = v.w;
	    UIBasicSprite.mTempPos[2].y = UIBasicSprite.mTempPos[3].y - borderScaled.w;
	    UIBasicSprite.mTempUVs[0].y = mOuterUV.yMin;
	    UIBasicSprite.mTempUVs[1].y = mInnerUV.yMin;
	    UIBasicSprite.mTempUVs[2].y = mInnerUV.yMax;
	    UIBasicSprite.mTempUVs[3].y = mOuterUV.yMax;
        
	    // Columns with no fill emit nothing, and an invisible centre type skips only the middle
	    // cell. Each cell adds four vertices, UVs and colours in the order bottom-left, top-left,
	    // top-right, bottom-right.
	    for (int x = 0; x < 3; ++x)
	    {
		    if (vertexFillUpper[x] <= 0f) continue;
		    int xNext = x + 1;
            
		    for (int y = 0; y < 3; ++y)
		    {
			    if ((centerType == AdvancedType.Invisible) && (x == 1) && (y == 1)) continue;
			    int yNext = y + 1;

			    verts.Add(new Vector3(UIBasicSprite.mTempPos[x].x, UIBasicSprite.mTempPos[y].y));
			    verts.Add(new Vector3(UIBasicSprite.mTempPos[x].x, UIBasicSprite.mTempPos[yNext].y));
			    verts.Add(new Vector3(UIBasicSprite.mTempPos[xNext].x, UIBasicSprite.mTempPos[yNext].y));
			    verts.Add(new Vector3(UIBasicSprite.mTempPos[xNext].x, UIBasicSprite.mTempPos[y].y));

			    uvs.Add(new Vector2(UIBasicSprite.mTempUVs[x].x, UIBasicSprite.mTempUVs[y].y));
			    uvs.Add(new Vector2(UIBasicSprite.mTempUVs[x].x, UIBasicSprite.mTempUVs[yNext].y));
			    uvs.Add(new Vector2(UIBasicSprite.mTempUVs[xNext].x, UIBasicSprite.mTempUVs[yNext].y));
			    uvs.Add(new Vector2(UIBasicSprite.mTempUVs[xNext].x, UIBasicSprite.mTempUVs[y].y));
			    
			    cols.Add(c);
			    cols.Add(c);
			    cols.Add(c);
			    cols.Add(c);
		    }
	    }
    }
}
