using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A page of the info screen (news, changelogs, credits). The subheaders are replaced by the
    /// date, the version and the build number when those are used. dateTime is a file time.
    /// </summary>
    public class DataContainerInfoPage : DataContainer
    {
        public int priority;

        public string textTable;
        public string textName;
        [TextArea (1, 10)]
        public string textDesc;

        public bool dateTimeUsed;
        public bool dateTimeDefinitive;
        public long dateTime;
        public string textLeftSubheader;

        public bool versionUsed;
        public int versionMajor;
        public int versionMinor;
        public int versionPatch;
        public string textRightHeader;

        public bool buildUsed;
        public int buildNumber;
        public string textRightSubheader;

        public List<DataBlockInfoSection> sections;
    }
}
