/*
 * Loads credits groups and keeps a copy of them ordered by priority. It can also rebuild the
 * groups from the sections of the "credits" info page. The constructor registers text handling
 * under the ui_credits sector and hooks OnAfterDeserialization, which refills dataSorted from the
 * base dictionary. ImportFromInfoPages turns each info page section into a group keyed by its
 * index, splits the section's text into lines, and splits each line into a name and a title.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerCreditsGroup : DataMultiLinker<DataContainerCreditsGroup>
    {
        /// <summary>
        /// Reading the collections this linker derives loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerCreditsGroup()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerCreditsGroup ()
        {
            // Group text is keyed under the ui_credits sector; textSectorKeys is passed by ref, so
            // the utility may replace the list.
            DataMultiLinkerUtility.RegisterStandardTextHandling (dataType, ref textSectorKeys, "ui_credits");
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Refilled by OnAfterDeserialization; read this list rather than the base dictionary when
        /// display order matters.
        /// </summary>
        public static List<DataContainerCreditsGroup> dataSorted = new List<DataContainerCreditsGroup> ();

        public static void OnAfterDeserialization ()
        {
            // Cleared first so a reload does not append a second copy of the groups already
            // listed.
            dataSorted.Clear ();

            foreach (KeyValuePair<string, DataContainerCreditsGroup> pair in DataMultiLinker<DataContainerCreditsGroup>.data)
            {
                dataSorted.Add (pair.Value);
            }

            // Sorts by ascending priority, so priority 1 comes before priority 5; List.Sort is not
            // stable, so groups with equal priority may appear in any order.
            dataSorted.Sort ( (x, y) => {return x.priority.CompareTo (y.priority);} );
        }

        void RedrawUI ()
        {
            // Skips the redraw when no credits view instance is set.
            if (CIViewCredits.ins != null)
            {
                CIViewCredits.ins.Redraw ();
            }
        }

        void ImportFromInfoPages ()
        {
            // Without a credits info page, the import stops before it touches the existing groups.
            DataContainerInfoPage creditsInfoPage = DataMultiLinker<DataContainerInfoPage>.GetEntry ("credits");
            if (creditsInfoPage == null)
                return;

            // The existing groups are discarded, so the import replaces the data rather than
            // merging into it; dataSorted is not rebuilt here.
            DataMultiLinkerCreditsGroup.data.Clear ();
            const string tokenSeparatorEntry = "\r\n";
            string[] tokenSeparatorEntryArray = new string[] { tokenSeparatorEntry };
            const string tokenSeparatorName = " - ";
            string[] tokenSeparatorNameArray = new string[] { tokenSeparatorName };

            for (int i = 0; i < creditsInfoPage.sections.Count; i ++)
            {
                DataBlockInfoSection section = creditsInfoPage.sections[i];

                DataContainerCreditsGroup group = new DataContainerCreditsGroup ();
                group.headerText = section.textHeader;
                group.bodyTextUnlocalized = null;
                group.bodyTextLocalized = null;
                group.entries = new List<DataBlockCreditsEntry> ();
                // The key comes from the section index with two digits, so section 3 becomes
                // group_03 and section 12 becomes group_12.
                group.key = string.Format ("group_{0:00}", i);
                DataMultiLinkerCreditsGroup.data.Add (group.key, group);

                foreach (string paragraph in section.textChanges)
                {
                    // Splits paragraphs on CRLF only and drops empty pieces, so a bare LF does not
                    // separate entries.
                    string[] linesInParagraph = paragraph.Split (tokenSeparatorEntryArray, System.StringSplitOptions.RemoveEmptyEntries);
                    
                    foreach (string line in linesInParagraph)
                    {
                        // Leading spaces and newlines are trimmed, then the line is split on " -
                        // ": "Name - Role" gives the parts "Name" and "Role", and any third part
                        // is ignored.
                        string[] idNameRole = UtilityString.TrimStart (line, " \n").Split (tokenSeparatorNameArray, System.StringSplitOptions.RemoveEmptyEntries);

                        var entry = new DataBlockCreditsEntry ();
                        // The entry is added before its fields are set, so a line made only of
                        // spaces yields no parts and still adds an empty entry.
                        group.entries.Add (entry);

                        if (idNameRole.Length >= 1)
                        {
                            entry.name = idNameRole[0];
                        }

                        if (idNameRole.Length >= 2)
                        {
                            entry.titleText = idNameRole[1];
                        }
                    }
                }
            }
        }
    }
}
