using System.Collections.Generic;
using JalviBex.Mobile.AntiVirus;

namespace ActionHandlers
{
    public class InfectedFileModel
    {
        /**<summary>Path to the file that contains fileInfo</summary>*/
        string fileName;

        /**<summary>Infected file details which needs to be displayed</summary>*/
        UpdateMode fileDetails;

        /**<summary>gets or sets a filename from which fileInfo need to be displayed</summary>*/
        public string FilePath
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        public UpdateMode Threat
        {
            get
            {
                return fileDetails;
            }
            set
            {
                fileDetails = value;
            }
        }

        /**<summary>gets the infections detected in the file</summary>*/
        public IList<string> Infections
        {
            get
            {
                return infections;
            }
        }

        IList<string> infections = new List<string>();
    }
}
