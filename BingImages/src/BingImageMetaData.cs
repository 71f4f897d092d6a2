using System.Diagnostics;

namespace BingImages
{
    /// <summary>
    /// Code is the settings key, the base of both file names, and the only field used for equality.
    /// </summary>
    public class BingImageMetaData
    {
        private uint _height;
        private uint _width;
        private string _relativePath;
        private string _name;
        private string _code;
        private string _info1;
        private string _info2;
        private uint _date;

        /// <summary>
        /// Constructor
        /// </summary>
        public BingImageMetaData()
        {
            // _date stays 0 until Code is assigned.
            _height = 100;
            _width = 100;
            _relativePath = string.Empty;
            _name = string.Empty;
            _code = string.Empty;
            _info1 = string.Empty;
            _info2 = string.Empty;
        }

        /// <summary>
        /// Height of the image.
        /// </summary>
        public uint Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Width of the image.
        /// </summary>
        public uint Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Relative path.
        /// </summary>
        public string RelativePath
        {
            get { return _relativePath; }
            set { _relativePath = value; }
        }

        /// <summary>
        /// Name of the image.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Code of the image.
        /// Also sets the date.
        /// </summary>
        public string Code
        {
            get { return _code; }
            set 
            { 
                _code = value;
                // The date is read from the digits at positions 7 and 8, for example "05" giving
                // 5; a code without them, such as the empty one, gives 0. The Date setter's 1–31
                // check is bypassed here.
                uint date;
                _date = _code.Length >= 9 && uint.TryParse(_code.Substring(7, 2), out date) ? date : 0;
            }
        }

        /// <summary>
        /// Info1 of the image.
        /// </summary>
        public string Info1
        {
            get { return _info1; }
            set { _info1 = value; }
        }

        /// <summary>
        /// Info2 of the image.
        /// </summary>
        public string Info2
        {
            get { return _info2; }
            set { _info2 = value; }
        }

        public uint Date
        {
            get { return _date; }
            // Values outside 1–31 leave _date unchanged.
            set { if (value > 0 && value < 32) _date = value; else Debugger.Break(); }
        }

        /// <summary>
        /// Copy all data from another meta data to this meta data.
        /// </summary>
        /// <param name="from">Meta data used to copy from.</param>
        public void CopyFrom(BingImageMetaData from)
        {
            // Code must come before Date: setting Code overwrites _date, and Date then restores
            // the source value if it lies in 1–31.
            Code = from.Code;
            Date = from.Date;
            Height = from.Height;
            Info1 = from.Info1;
            Info2 = from.Info2;
            Name = from.Name;
            RelativePath = from.RelativePath;
            Width = from.Width;
        }

        /// <summary>
        /// Checks if a meta data object is equal to this object.
        /// The check is done using code property only because the preview meta data code and the returned valued from the web service is different for some reasons.
        /// </summary>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public bool IsEqual(BingImageMetaData metaData)
        {
            // Compares by Code only, using the culture-sensitive string.Compare. A null argument
            // throws.
            return (0 == string.Compare(metaData.Code, this._code));
        }

        public static string GetThumbnailName(BingImageMetaData metaData)
        {
            // Code "X" gives "thumbnailX.jpg"; RecentImages strips the prefix back off.
            return "thumbnail" + metaData.Code + ".jpg";
        }

        public static bool IsThumbnailImage(string fileName)
        {
            // A case-sensitive match anywhere in the name.
            return fileName.Contains("thumbnail");
        }
    }
}
