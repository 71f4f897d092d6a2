using System;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Diagnostics;

namespace BingImages
{
    /// <summary>
    /// The recent list is kept directly in the application-wide settings, keyed by image code.
    /// Navigation and trimming go by the settings' enumeration order, and most code here casts
    /// every value to BingImageMetaData.
    /// </summary>
    public class RecentImages
    {
        // the isolated storage to save the recent list
        IsolatedStorageSettings isolatedStoreSettings;

        // cosntants
        static int MAX_RECENT = 16; // maximum length of the recent list

        /// <summary>
        /// Constructor
        /// </summary>
        public RecentImages()
        {
            // Any failure during setup or cleanup is swallowed, so construction never throws.
            try
            {
                isolatedStoreSettings = IsolatedStorageSettings.ApplicationSettings;

                try
                {
                    // remove recent metadata w/o images or vice versa
                    for (int i = isolatedStoreSettings.Count - 1; i >= 0; i--)
                    {
                        using IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                        // The code is also the settings key, matching how QueueMetaData adds
                        // entries.
                        string code = ((BingImageMetaData)isolatedStoreSettings.ElementAt(i).Value).Code; // key
                        string codeImg = code + ".jpg"; // value
                        string thumbCode = BingImageMetaData.GetThumbnailName((BingImageMetaData)isolatedStoreSettings.ElementAt(i).Value);

                        // if the image file doesn't eixst or no thumbnail file is found.
                        if (!isoFile.FileExists(codeImg) || !isoFile.FileExists(thumbCode))
                        {
                            try
                            {
                                isolatedStoreSettings.Remove(code);
                            }
                            catch { }
                        }
                    }

                    // clean up
                    using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // remove image files that have no correspondings meta data
                        string[] fileNames = isoFile.GetFileNames();
                        using IsolatedStorageFile curIsoFile = IsolatedStorageFile.GetUserStoreForApplication();

                        // This runs after the metadata pruning above, so the surviving file of a
                        // broken pair is deleted here. For example, if only X.jpg exists, entry X
                        // is removed above and X.jpg is then found orphaned.
                        foreach (string filename in fileNames)
                        {
                            // This matches ".jpg" anywhere in the name, but the code is derived by
                            // dropping the last four characters, so it assumes the name ends in a
                            // four-character extension.
                            if (filename.ToLower().Contains(".jpg"))
                            {
                                string code = string.Empty;

                                if (BingImageMetaData.IsThumbnailImage(filename))
                                {
                                    // Example: "thumbnailX.jpg" becomes "thumbnailX", then "X".
                                    // Every occurrence of "thumbnail" is removed.
                                    code = filename.Remove(filename.Length - 4).Replace("thumbnail", "");
                                }
                                else
                                {
                                    code = filename.Remove(filename.Length - 4);
                                }

                                if (!isolatedStoreSettings.Contains(code))
                                {
                                    // delete img
                                    curIsoFile.DeleteFile(filename);
                                }
                                else
                                {
                                    // A zero-length file counts as broken: the file and its entry
                                    // are both removed. Whether the paired file is also deleted in
                                    // this pass depends on listing order; if it was listed
                                    // earlier, it stays until the next construction.
                                    IsolatedStorageFileStream s = new IsolatedStorageFileStream(filename, System.IO.FileMode.OpenOrCreate, curIsoFile);
                                    using (s)
                                    {
                                        if (s.Length <= 0)
                                        {
                                            curIsoFile.DeleteFile(filename);
                                            isolatedStoreSettings.Remove(code);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
                // Runs even if the cleanup above threw. It trims from the end of the enumeration
                // order until at most MAX_RECENT entries remain. Nothing is saved here; the
                // changes are written by the next Save.
                while (isolatedStoreSettings.Count > MAX_RECENT) //keep only a max number of items
                    isolatedStoreSettings.Remove(isolatedStoreSettings.ElementAt(isolatedStoreSettings.Count - 1).Key);
            }
            catch (Exception)
            {
            }
        }

        ~RecentImages()
        {
        }

        /// <summary>
        /// Adds a meta data to the recent list.
        /// </summary>
        /// <param name="metaData">The meta data to add to recent.</param>
        public void AddToRecent(BingImageMetaData metaData)
        {
            // The code doubles as the settings key, so adding an image already in the list
            // replaces it.
            QueueMetaData(metaData.Code, metaData);
        }

        /// <summary>
        /// Gets the current count of recent list
        /// </summary>
        /// <returns>The count of recent list</returns>
        public Int32 Count()
        {
            // Counts every settings entry, not only metadata.
            return this.isolatedStoreSettings.Count;
        }

        /// <summary>
        /// Gets the maximum count of recent list.
        /// </summary>
        /// <returns>The maximum count of recent list</returns>
        public Int32 MaxCount()
        {
            return RecentImages.MAX_RECENT;
        }

        /// <summary>
        /// Gets the previous item on the recent list.
        /// </summary>
        /// <param name="currentMetaData">Current meta data</param>
        /// <returns>The previous meta data</returns>
        public BingImageMetaData GetPreviousMetaData(BingImageMetaData currentMetaData)
        {
            // Returned unchanged if the current item is not found or is already the last one.
            BingImageMetaData result = currentMetaData;

            // find current item
            for (int i = 0; i < isolatedStoreSettings.Count; i++)
            {
                if (currentMetaData.IsEqual((BingImageMetaData)isolatedStoreSettings.ElementAt(i).Value))
                {
                    // get the next one if it's not the last one.
                    if (i + 1 < isolatedStoreSettings.Count)
                    {
                        // "Previous" is the next index, since entries are re-added oldest first.
                        result = (BingImageMetaData)isolatedStoreSettings.ElementAt(i + 1).Value;
                    }
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the next item on the recent list.
        /// </summary>
        /// <param name="currentMetaData">Current meta data</param>
        /// <returns>The next meta data</returns>
        public BingImageMetaData GetNextMetaData(BingImageMetaData currentMetaData)
        {
            BingImageMetaData result = currentMetaData;

            // find current item
            for (int i = 0; i < isolatedStoreSettings.Count; i++)
            {
                // At index 0 there is nothing newer, so the current item is returned.
                if (currentMetaData.IsEqual((BingImageMetaData)isolatedStoreSettings.ElementAt(i).Value) && i - 1 >= 0)
                {
                    result = (BingImageMetaData)isolatedStoreSettings.ElementAt(i - 1).Value;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the meta data installed per index.
        /// </summary>
        /// <param name="index">The index of the meta data.</param>
        /// <returns>The meta data.</returns>
        public BingImageMetaData GetMetaData(int index)
        {
            // Throws if the index is outside the list.
            return (BingImageMetaData)isolatedStoreSettings.ElementAt(index).Value;
        }

        /// <summary>
        /// Gets the meta data if it exists based on the code.
        /// </summary>
        /// <param name="code">The code of the meta data.</param>
        /// <returns>The meta data if it exists</returns>
        public BingImageMetaData GetMetaData(string code)
        {
            // Throws KeyNotFoundException for an unknown code.
            return (BingImageMetaData)isolatedStoreSettings[code];
        }

        /// <summary>
        /// Queues the item on the recent list, also removesd the last item in the list if the list is full.
        /// </summary>
        /// <param name="key">The key of the pair, key is used to take back the value.</param>
        /// <param name="value">The value of the pair, pair saved on the list.</param>
        void QueueMetaData(string key, Object value)
        {
            try
            {
                // Removing the key first avoids a duplicate-key Add below and moves a re-viewed
                // image to the newest position.
                if (isolatedStoreSettings.Contains(key))
                {
                    //if the same image, remove it
                    isolatedStoreSettings.Remove(key);
                }

                // The capacity is only a sizing hint; the list can briefly hold MAX_RECENT + 1
                // items.
                IList<BingImageMetaData> metaDataList = new List<BingImageMetaData>(RecentImages.MAX_RECENT);

                //store recent meta data only
                foreach (string k in isolatedStoreSettings.Keys)
                {
                    // Values of other types are left in settings untouched.
                    if (isolatedStoreSettings[k] is BingImageMetaData)
                    {
                        metaDataList.Add((BingImageMetaData)isolatedStoreSettings[k]);
                    }
                }

                // The newest item goes last. With 16 stored plus this one, 17 items exist, so
                // index 0, the oldest, is dropped.
                metaDataList.Add((BingImageMetaData)value);

                if (metaDataList.Count > MAX_RECENT)
                {
                    metaDataList.RemoveAt(0);
                }

                // remove all recent meta data
                for (int i = isolatedStoreSettings.Count - 1; i >= 0; i--)
                {
                    string key2 = isolatedStoreSettings.ElementAt(i).Key;

                    if (isolatedStoreSettings[key2] is BingImageMetaData)
                    {
                        isolatedStoreSettings.Remove(key2);
                    }
                }

                // readd all recent metadata
                foreach (BingImageMetaData data in metaDataList)
                {
                    isolatedStoreSettings.Add(data.Code, data);
                }
            }
            catch (Exception)
            {
                // Save below still runs, so any partly rebuilt state is persisted.
                Debugger.Break();
            }
            Save();
        }

        /// <summary>
        /// Gets the value by key on the isolated storage.
        /// </summary>
        /// <typeparam name="valueType">The type of the object you saved.</typeparam>
        /// <param name="Key">Key of the pair</param>
        /// <param name="defaultValue">Default value to return if fails to find the key.</param>
        /// <returns>Value of the pair</returns>
        valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            try
            {
                // A stored value of another type throws InvalidCastException, which is not caught
                // here.
                return (valueType)isolatedStoreSettings[Key];
            }
            catch (KeyNotFoundException) { }
            catch (System.ArgumentException) { }
            return defaultValue;
        }

        /// <summary>
        /// Saves all the recent List.
        /// </summary>
        public void Save()
        {
            this.isolatedStoreSettings.Save();
        }
    }
}
