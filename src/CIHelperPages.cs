/*
 * Lays out a list of objects as a paged grid of pooled prefab instances, with left and right
 * buttons that step through the pages. The navigation handlers shift the page index and redraw the
 * list stored by the last Redraw call. Redraw wraps the index into range and places one instance
 * per element on the current page. It hides the rest of the pool and passes each element and
 * instance to onElementRedraw to fill in the content.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CIHelperPages : MonoBehaviour
{
    public MonoBehaviour elementPrefab;
    public CIButton buttonPageLeft;
    public CIButton buttonPageRight;
    public UILabel labelElementCount;
    public UILabel labelPageIndex;

    int pageIndex;
    List<object> elementsLast;
    List<MonoBehaviour> elementPool;

    public int elementSpacingHorizontal = 60;
    public int elementSpacingVertical = 60;
    public int elementCountPerRow = 5;
    public int elementRowLimit = 10;

    public Action<object, MonoBehaviour> onElementRedraw;

    void Awake()
    {
        buttonPageLeft.callbackOnClick = new UICallback(OnNavLeft);
        buttonPageRight.callbackOnClick = new UICallback(OnNavRight);
    }

    /// <summary>
    /// Returns a remainder from 0 to m-1 even for negative x, so Modulo(-1, 3) is 2 and stepping
    /// left from the first page lands on the last.
    /// </summary>
    int Modulo(int x, int m)
    {
        int r = x % m;
        return r < 0 ? r + m : r;
    }

    void OnNavLeft()
    {
        pageIndex -= 1;
        Redraw(elementsLast);
    }

    void OnNavRight()
    {
        pageIndex += 1;
        Redraw(elementsLast);
    }

    void Redraw(List<object> elements)
    {
        elementsLast = elements;

        bool listAvailable = elements != null;

        int elementCount = listAvailable ? elements.Count : 0;
        int elementsPerPage = elementRowLimit * elementCountPerRow;
        // With the defaults of 10 rows of 5, a page holds 50 elements, so 120 elements give 3
        // pages and no elements give 0 pages.
        int pageTotal = Mathf.CeilToInt((float)elementCount / elementsPerPage);

        pageIndex = pageTotal > 0 ? Modulo(pageIndex, pageTotal) : 0;

        int elementLoopFrom = elementsPerPage * pageIndex;
        // The last page is cut at the element count, so page index 2 of 120 elements covers
        // elements 100 to 119.
        int elementLoopTo = Mathf.Min(elementsPerPage * (pageIndex + 1), elementCount);

        UIHelper.PrepareForPoolIteration(ref elementPool, out int poolID, out int poolIndex, out int poolUsed);
        for (int i = elementLoopFrom; i < elementLoopTo; i++)
        {
            int iWithinPage = i - elementLoopFrom;
            object element = listAvailable ? elements[i] : null;

            MonoBehaviour instance = UIHelper.GetInstanceFromPool(elementPool, elementPrefab, transform, poolID, ref poolIndex, ref poolUsed);

            // Index 7 within a page of 5 per row lands in row 1, column 2, at (120, -60) with the
            // default spacing.
            int rowIndex = Mathf.FloorToInt((float)iWithinPage / elementCountPerRow);
            int colIndex = iWithinPage % elementCountPerRow;
            var position = new Vector3(colIndex * elementSpacingHorizontal, -rowIndex * elementSpacingVertical, 0.0f);

            instance.transform.localPosition = position;
            instance.gameObject.name = $"{i}_c{colIndex}_r{rowIndex}";

            onElementRedraw?.Invoke(element, instance);
        }
        UIHelper.HideUnusedPoolInstances(elementPool, poolUsed);

        bool navEnableRight = pageIndex < pageTotal - 1;
        bool navEnableLeft = pageIndex > 0;

        buttonPageLeft.available = navEnableLeft;
        buttonPageRight.available = navEnableRight;

        // The buttons are shown only when the list needs more than one page.
        bool navVisibility = elementCount > elementsPerPage;
        buttonPageLeft.gameObject.SetActive(navVisibility);
        buttonPageRight.gameObject.SetActive(navVisibility);

        labelPageIndex.text = $"{pageIndex + 1}/{pageTotal}";
        labelElementCount.text = elementCount.ToString();
    }
}
