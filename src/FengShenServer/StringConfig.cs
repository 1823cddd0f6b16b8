/*
 * Loads key–value text pairs from lan.xml into a Hashtable when Instance is initialized. GetString
 * looks a key up and returns a fixed fallback message when the key is absent.
 */
using System.Web;
using System.Xml;
using System.Collections;

namespace FengShenServer
{
    class StringConfig
    {
        XmlDocument doc = new XmlDocument();
        Hashtable words = new Hashtable();
        private StringConfig()
        {
            doc.Load("lan.xml");

            XmlNodeList nodes = doc.SelectNodes("language");
            XmlNodeList children = nodes[0].SelectNodes("n");

            for (int i = 0; i < children.Count; i++)
            {
                // A repeated key makes Hashtable.Add throw, which aborts creation of Instance.
                words.Add(children[i].Attributes["key"].Value, children[i].Attributes["value"].Value);
            }
        }

        public static StringConfig Instance = new StringConfig();
        public string GetString(string key)
        {
            if (words.ContainsKey(key))
                return words[key] as string;
            else
                return "获取文字失败";
        }
    }
}
