/*
 * Shows a paged viewer over the info page entries, ordered by ascending priority. Awake builds two
 * pools ahead of time: 20 section blocks and 10 table buttons, all inactive. RefreshContent draws
 * the entry at `selection`. It fills the header labels and the table buttons, stacks section
 * blocks below the description and sizes the drag widget to the content. The table, next and
 * previous buttons only change `selection` and then call RefreshContent, so that field is the
 * single piece of state they share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using PhantomBrigade.Data;

public class CIViewPauseInfoPages : CIViewPausePage
{
    public static CIViewPauseInfoPages ins;

	public UILabel labelCount;
	public CIButton buttonNext;
	public CIButton buttonPrev;

    public UILabel labelHeader;
    public UILabel labelDateTime;
    public UILabel labelVersion;
    public UILabel labelBuild;
    public UILabel labelDesc;
    /// <summary>
    /// Gap in pixels added below the description before the first section block; see RefreshContent
    /// for how it feeds the stacking offset.
    /// </summary>
    public int sectionOffset = 24;
    public UIWidget widgetDrag;
    public CIScrollView scrollView;

    public CIButton tableButtonPrefab;
    public Transform tableHolder;
    public Transform sectionHolder;
    public CIHelperBlockChangelog sectionPrefab;

    /// <summary>
    /// Index into the priority-sorted entry list, starting at 0; it is used both to pick the page
    /// and to disable that page's table button.
    /// </summary>
    private int selection;
    private List<CIHelperBlockChangelog> sectionInstances;
    private List<CIButton> tableButtons;

    private static bool IsSafe()
    {
        if (ins == null || !Application.isPlaying)
            return false;
        return true;
    }
	
	protected override void Awake()
	{
		base.Awake();
        ins = this;

        UtilityGameObjects.ClearChildren(sectionHolder);
        sectionInstances = new List<CIHelperBlockChangelog>();
        // Hard cap on sections per page: RefreshContent skips any section index that has no block
        // here.
        int maxSectionCount = 20;
        for (int i = 0; i < maxSectionCount; i++)
        {
            CIHelperBlockChangelog newSection = UIHelper.CreateUIObject(sectionPrefab, sectionHolder) as CIHelperBlockChangelog;
            // Only a starting layout; RefreshContent moves each active block to its stacked
            // position.
            newSection.transform.localPosition = new Vector3(0f, i * -100, 0f);
            newSection.gameObject.SetActive(false);
            newSection.name = string.Format("SectionBlock_{0}", i);
            sectionInstances.Add(newSection);
        }

        //Clear table
        UtilityGameObjects.ClearChildren(tableHolder);
        tableButtons = new List<CIButton>();

        //Spawn inactive elements intended for later usage
        int maxButtonCount = 10;
        for (int i = 0; i < maxButtonCount; i++)
        {
            CIButton newElement = UIHelper.CreateUIObject(tableButtonPrefab, tableHolder) as CIButton;
            newElement.transform.localPosition = new Vector3(0f, i * -64, 0f);
            newElement.gameObject.SetActive(false);
            newElement.name = string.Format("TableButton_{0}", i);

            // Each button passes its own index, which OnTableButton treats as a position in the
            // priority-sorted list; pages beyond the tenth get no table button.
            newElement.callbackOnClick = new UICallback(OnTableButton, i);

            tableButtons.Add(newElement);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Runs after Awake has built both pools, which RefreshContent indexes into.
        RefreshContent();

        buttonNext.callbackOnClick = new UICallback(OnNextPage);
        buttonPrev.callbackOnClick = new UICallback(OnPrevPage);
    }

    /// <summary>
    /// Opens only while the pause root is open and this page is not already open; sibling pages are
    /// closed and the footer is shown.
    /// </summary>
    public override void TryEntry()
    {
        if (!CIViewPauseRoot.ins.IsEntered())
            return;
        if (entered)
            return;

        base.TryEntry();

        CIViewPauseRoot.ins.TryExitSubordinates(this);
        CIViewPauseRoot.ins.labelHeader.text = DataManagerText.GetText("ui_pause", "root_button_info", false);

        CIViewPauseFooter.ins.TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;

        base.TryExit(callbackOnComplete);
    }

    public void RefreshContent()
	{
        var entries = DataMultiLinker<DataContainerInfoPage>.data;
        if (entries == null || entries.Count == 0)
        {
            labelHeader.text = "No releases found";
            labelDesc.text = "Verify the contents of the Configs folder: perhaps this build doesn't include any release history";
            labelCount.text = "0[aa] / 0";
            sectionHolder.gameObject.SetActive(false);
            buttonPrev.available = false;
            buttonNext.available = false;
            return;
        }

        var entriesSorted = entries.Values.ToList();
        // List.Sort is not stable, so entries with equal priority have no guaranteed relative
        // order.
        entriesSorted.Sort((x, y) => x.priority.CompareTo(y.priority));

        int pageCount = entriesSorted.Count;
        // An out-of-range selection shows the first entry instead of throwing.
        var entry = UtilityMath.IsValidIndex(selection, entriesSorted) ? entriesSorted[selection] : entriesSorted[0];

        for (int i = 0; i < tableButtons.Count; i++)
        {
            CIButton instance = tableButtons[i];

            if (i >= pageCount)
            {
                if (instance.gameObject.activeSelf)
                    instance.gameObject.SetActive(false);
                continue;
            }

            if (!instance.gameObject.activeSelf)
                instance.gameObject.SetActive(true);

            // The button of the page being viewed is made unavailable, marking it as current.
            instance.available = selection != i;

            var label = instance.TryGetLabel(0);
            if (label != null)
            {
                var page = entriesSorted[i];
                // Short table text is preferred; the full name is used when it is missing or
                // empty.
                label.text = !string.IsNullOrEmpty(page.textTable) ? page.textTable : page.textName;
            }
        }

        labelHeader.text = entry.textName;

        if (entry.dateTimeUsed)
        {
            // The stored long is read as a Windows file time and converted to local time.
            DateTime time = DateTime.FromFileTime(entry.dateTime);
            // Zero shows "-"; a definitive date shows two-digit day and month plus year; otherwise
            // only month and year are shown with the "(subject to change)" note.
            string dateString = entry.dateTime == 0 ? "-" : entry.dateTimeDefinitive ? string.Format("{0:00}.{1:00}.{2}", time.Day, time.Month, time.Year) : string.Format("{0:00}.{1} [aa](subject to change)", time.Month, time.Year);
            labelDateTime.text = dateString;
        }
        else
        {
            labelDateTime.text = entry.textLeftSubheader;
        }

        // With version fields on, e.g. 1, 4, 2 gives "1.4.2"; otherwise the free right header text
        // is shown.
        labelVersion.text = entry.versionUsed ? string.Format("{0}.{1}.{2}", entry.versionMajor, entry.versionMinor, entry.versionPatch) : entry.textRightHeader;
        labelBuild.text = entry.buildUsed ? string.Format("Build {0}", entry.buildNumber) : entry.textRightSubheader;

        labelDesc.text = entry.textDesc;

        // Counter is 1-based: selection 0 of 5 entries reads "1 / 5".
        labelCount.text = string.Format("{0}[aa] / {1}", selection + 1, entries.Count);

        sectionHolder.gameObject.SetActive(true);
        buttonPrev.available = selection > 0;
        buttonNext.available = selection < entries.Count - 1;

        int sectionsUsed = 0;
        // Sections start below the description: with height 200 and offset 24, the first block
        // sits at y = -224.
        int yOffset = labelDesc.height + sectionOffset;
        if (entry.sections != null)
        {
            for (int i = 0; i < entry.sections.Count; i++)
            {
                if (!UtilityMath.IsValidIndex(i, sectionInstances))
                    continue;

                var section = entry.sections[i];
                CIHelperBlockChangelog instance = sectionInstances[i];
                instance.Activate(section);
                instance.transform.localPosition = new Vector3(0f, -yOffset, 0f);

                sectionsUsed += 1;
                // Each block advances the offset by its list height plus reserved space; e.g. 150
                // + 40 puts the next block at y = -414.
                int currentHeight = instance.labelList.height + instance.heightReserved;
                yOffset += currentHeight;
            }
        }

        // When fewer than all but one block were filled, blocks from `sectionsUsed` onward are
        // deactivated so sections of a longer previous page are not left showing.
        if (sectionsUsed < sectionInstances.Count - 1)
        {
            for (int i = sectionsUsed; i < sectionInstances.Count; i++)
            {
                sectionInstances[i].Deactivate();
            }
        }

        // The drag widget takes the total stacked height so the scroll view's range covers every
        // section.
        widgetDrag.height = yOffset;
        scrollView.UpdatePanel();
    }

    private void OnTableButton(int index)
    {
        var entries = DataMultiLinker<DataContainerInfoPage>.data;
        if (entries == null)
            return;

        // Clamped to valid pages, e.g. index 5 with 3 entries selects 2.
        selection = Mathf.Clamp(index, 0, entries.Count - 1);
        RefreshContent();
    }

    private void OnNextPage()
    {
        var entries = DataMultiLinker<DataContainerInfoPage>.data;
        if (entries == null)
            return;

        // Stops at the last page instead of wrapping.
        selection = Mathf.Min(selection + 1, entries.Count - 1);
        RefreshContent();
    }

    private void OnPrevPage()
    {
        var entries = DataMultiLinker<DataContainerInfoPage>.data;
        if (entries == null)
            return;

        // Stops at the first page instead of wrapping.
        selection = Mathf.Max(selection - 1, 0);
        RefreshContent();
    }
}
