/*
 * Loads three keyword lists from XML config files into one process-wide instance and uses the
 * first two lists to detect or mask banned words in text. The static instance's constructor calls
 * ReloadDirtyWords, which calls LoadXml and turns any exception into the static Invaild flag.
 * CheckDirtyWord and FilterDirtyWord use the first list. CheckDirtyWord2 and FilterDirtyWord2 use
 * the second list, which is the same list object as the first when the second file is absent. All
 * matching compares upper-cased copies, so it ignores letter case.
 */
namespace FengShenServer
{
	using System;
	using System.Collections;
	using System.Xml;
	
	public class DirtyWordsManager
	{
		private static bool _invaild = false;

		public static DirtyWordsManager Instance
		{
			get
			{
				return _instance;
			}
		}

		public static bool Invaild
		{
			get { return _invaild; }
		}

		/// <summary>
		/// Static initializers run in textual order, so _invaild is already false when this
		/// constructor runs ReloadDirtyWords. If this line were moved above _invaild, that false
		/// initializer would run afterwards and overwrite a load failure.
		/// </summary>
		private static DirtyWordsManager _instance = new DirtyWordsManager();

		private DirtyWordsManager()
		{
			ReloadDirtyWords();
		}

    	private ArrayList _dirtyWordsList = new ArrayList();
    	private ArrayList _dirtyWordsList2 = new ArrayList();
    	/// <summary>
    	/// Holds the keywords attribute of each dealers node from the third file. It is empty when
    	/// that file is missing.
    	/// </summary>
    	public ArrayList _nonWallowList = new ArrayList();

      /// <summary>
      /// Any exception from LoadXml ends the load at that point. The lists keep whatever was added
      /// before the failure, and only the flag records that the load went wrong.
      /// </summary>
      public void ReloadDirtyWords()
      {
        try
        {
          LoadXml("Config/DirtyWords.xml", "Config/DirtyWords2.xml", "Config/NonWallowList.xml");
        }
        catch (Exception)
        {
          _invaild = true;
        }
      }

		private void LoadXml(string xmlFile, string xmlFile2, string xmlFile3)
		{

			// Fresh lists replace the old ones before any file is read. A failed reload therefore
			// leaves empty or partly filled lists rather than the previous contents.
			_dirtyWordsList = new ArrayList();
			_dirtyWordsList2 = new ArrayList();
			_nonWallowList = new ArrayList();

			// 脏字库一
      XmlDocument xmlDoc = new XmlDocument();
      // With no resolver, the document loads without fetching any external resource it refers to.
      xmlDoc.XmlResolver = null;
      xmlDoc.Load(xmlFile);
      XmlNodeList dirtyWords = xmlDoc.SelectNodes("data/dirtywords");
	    if (dirtyWords != null)
	    {
		    foreach (XmlNode dwNode in dirtyWords)
		    {
			    // A node without a keywords attribute makes the indexer return null, and reading
			    // Value then throws. ReloadDirtyWords catches that and sets the invalid flag.
			    _dirtyWordsList.Add(dwNode.Attributes["keywords"].Value);
		    }
	    }
			SvLogger.Debug("Load DirtyWords1 Succ : File = {0}, Count = {1}.", xmlFile, _dirtyWordsList.Count);

			// 脏字库二
			if (System.IO.File.Exists(xmlFile2))
			{
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlFile2);
				dirtyWords = xmlDoc.SelectNodes("data/dirtywords");
				if (dirtyWords != null)
				{
					foreach (XmlNode dwNode in dirtyWords)
					{
						_dirtyWordsList2.Add(dwNode.Attributes["keywords"].Value);
					}
				}
				SvLogger.Debug("Load DirtyWords2 Succ : File = {0}, Count = {1}.", xmlFile2, _dirtyWordsList2.Count);
			}
			else
			{
				// Both fields now point to one list object, so the 2 methods check exactly the
				// first file's words.
				_dirtyWordsList2 = _dirtyWordsList;
				SvLogger.Debug("Load DirtyWords2 Succ : Equal DirtyWords1.");
			}



			//可进行充值玩家列表
			if (System.IO.File.Exists(xmlFile3))
			{
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(xmlFile3);
				XmlNodeList Dealers1 = xmlDoc.SelectNodes("data/dealers");
				if (Dealers1 != null)
				{
					foreach (XmlNode dealerNode in Dealers1)
					{
						_nonWallowList.Add(dealerNode.Attributes["keywords"].Value);
					}
				}
				SvLogger.Debug("Load NonWallowList Succ : File = {0}, Count = {1}.", xmlFile3, _nonWallowList.Count);
			}
			else
			{
				_nonWallowList = new ArrayList();
				SvLogger.Debug("Load NonWallowList Succ : NonWallowList = Null.");
			}
		}

		/// <summary>
		/// 查脏字
		/// </summary>
		/// <param name="data">默认大小写不敏感</param>
		/// <returns></returns>
		public bool CheckDirtyWord(string data)
		{
			foreach(string dirtyWords in _dirtyWordsList)
			{
				// Empty entries are skipped because IndexOf of an empty string returns 0, which
				// would flag every input. For example, "abcBad" against "bad" compares "ABCBAD"
				// with "BAD" and finds index 3, so the method returns true.
				if (dirtyWords != "" && (data.ToUpper().IndexOf(dirtyWords.ToUpper())>=0))
					return true;
			}
			return false;
		}

		/// <summary>
		/// 滤除脏字
		/// </summary>
		/// <param name="data">默认大小写不敏感</param>
		/// <returns></returns>
		public string FilterDirtyWord(string data)
		{
			// Searching runs on this upper-cased copy while the same cuts are applied to data.
			// This keeps the original casing outside each match, assuming both strings stay equal
			// in length.
			string upperdata = data.ToUpper();
			foreach (string dirtyWords in _dirtyWordsList)
			{
				if (dirtyWords != "")
				{
					string upperDirtyWords = dirtyWords.ToUpper();
					int lastIndex = 0;
					while(lastIndex >= 0)
					{
						// Each pass searches again from the start. With "xBadyBAD" and "bad", the
						// first match at 1 gives "x***yBAD", the next at 5 gives "x***y***", and
						// -1 ends the loop.
						lastIndex = upperdata.IndexOf(upperDirtyWords);
						if(lastIndex >= 0)
						{
							upperdata = upperdata.Substring(0,lastIndex)+"***"+upperdata.Substring(lastIndex+upperDirtyWords.Length);
							data = data.Substring(0,lastIndex)+"***"+data.Substring(lastIndex+upperDirtyWords.Length);
						}
					}
				}
			}
			return data;
		}

        /// <summary>
        /// 查脏字2
        /// </summary>
        /// <param name="data">默认大小写不敏感</param>
        /// <returns></returns>
        public bool CheckDirtyWord2(string data)
        {
            // This is the same case-insensitive scan as CheckDirtyWord, run over the second list.
            foreach (string dirtyWords in _dirtyWordsList2)
            {
                if (dirtyWords != "" && (data.ToUpper().IndexOf(dirtyWords.ToUpper()) >= 0))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 滤除脏字2
        /// </summary>
        /// <param name="data">默认大小写不敏感</param>
        /// <returns></returns>
        public string FilterDirtyWord2(string data)
        {
            string upperdata = data.ToUpper();
            foreach (string dirtyWords in _dirtyWordsList2)
            {
                if (dirtyWords != "")
                {
                    string upperDirtyWords = dirtyWords.ToUpper();
                    int lastIndex = 0;
                    while (lastIndex >= 0)
                    {
                        lastIndex = upperdata.IndexOf(upperDirtyWords);
                        if (lastIndex >= 0)
                        {
                            upperdata = upperdata.Substring(0, lastIndex) + "***" + upperdata.Substring(lastIndex + upperDirtyWords.Length);
                            data = data.Substring(0, lastIndex) + "***" + data.Substring(lastIndex + upperDirtyWords.Length);
                        }
                    }
                }
            }
            return data;
        }
		}
	}
