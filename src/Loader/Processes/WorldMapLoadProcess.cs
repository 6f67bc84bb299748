/*
 * Downloads and builds the world map. OnStart resolves the language and map version, then starts a
 * WWW request for the localized map XML. Each OnUpdate eases progress toward 1 and advances one
 * sub-state: Loading until the download finishes and its text is loaded, then Parsing, which
 * rebuilds WorldMap from the XML in a single update and calls Done.
 */
using UnityEngine;

using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using Loader.Processes;

namespace Loader.Processes
{
    public class WorldMapLoadProcess : Process
    {
        private enum SubState
        {
            Idle,
            Loading,
            Parsing,
            Complete
        }

        private SubState _state;
        private int _mapVersion;
        private string _language;
        private WWW _www;
        private XmlDocument _mapXml;

        /// <summary>
        /// -1 and null mean use GlobalParams.VERSION_MAP and GlobalParams.LANGUAGE, resolved in
        /// OnStart.
        /// </summary>
        public WorldMapLoadProcess() : this(-1)
        {
        }

        public WorldMapLoadProcess(int mapVersion) : this(mapVersion, null)
        {
        }

        public WorldMapLoadProcess(int mapVersion, string language) : base(1.0f)
        {
            _mapVersion = mapVersion;
            _language = language;
            _state = SubState.Idle;
        }

        public override string Name
        {
            get { return "Map initializing"; }
        }

        public override void OnStart()
        {
            if (_language == null)
            {
                _language = GlobalParams.LANGUAGE;
            }
            if (_mapVersion == -1)
            {
                _mapVersion = GlobalParams.VERSION_MAP;
            }

            _state = SubState.Loading;

            // Language "EN" and version 12 give the path "xml/en/map_12.xml", which is then
            // prefixed with the content host.
            string url = "xml/" + _language.ToLower() + "/map_" + _mapVersion + ".xml";
            url = "https://cdn.example/content/" + url;
            _www = new WWW(url);
        }

        public override void OnUpdate()
        {
            Progress += (1.0f - Progress) / ProgressSpeed;

            if (_state == SubState.Loading)
            {
                if (_www != null && _www.isDone)
                {
                    _mapXml = new XmlDocument();
                    // A null resolver keeps XmlDocument from fetching external entities or DTDs
                    // while parsing.
                    _mapXml.XmlResolver = null;
                    // A failed download is logged and reported through Error. Bad text from a
                    // successful download still throws from LoadXml inside Update.
                    if (!string.IsNullOrEmpty(_www.error))
                    {
                        Debug.LogError("Map download failed: " + _www.error);
                        _www.Dispose();
                        _www = null;
                        Error();
                        return;
                    }
                    _mapXml.LoadXml(_www.text);
                    _www.Dispose();
                    _www = null;

                    _state = SubState.Parsing;
                }
            }
            else if (_state == SubState.Parsing)
            {
                XmlNode root = _mapXml.DocumentElement;
                IEnumerator enumerator = root.GetEnumerator();
                WorldMap worldMap = WorldMap.instance;
                // The map is cleared first, so this load replaces any locations already added.
                worldMap.Reset();

                while (enumerator.MoveNext())
                {
                    // Each child of the root is one location with id, parent, x, y and title
                    // attributes; a missing attribute makes GetNamedItem return null, and the
                    // Value access then throws from Update.
                    XmlNode nodeLocation = enumerator.Current as XmlNode;
                    string locationId = nodeLocation.Attributes.GetNamedItem("id").Value;
                    string locationParentId = nodeLocation.Attributes.GetNamedItem("parent").Value;
                    int x = int.Parse(nodeLocation.Attributes.GetNamedItem("x").Value);
                    int y = int.Parse(nodeLocation.Attributes.GetNamedItem("y").Value);
                    string title = nodeLocation.Attributes.GetNamedItem("title").Value;

                    List<Price> prices = new List<Price>();

                    // Prices come from the children of the location's first child node, each with
                    // a value attribute and a numeric cnt.
                    IEnumerator enumerator2 = nodeLocation.FirstChild.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        prices.Add(new Price(
                            (enumerator2.Current as XmlNode).Attributes.GetNamedItem("value").Value,
                            long.Parse((enumerator2.Current as XmlNode).Attributes.GetNamedItem("cnt").Value)
                        ));
                    }

                    WorldMapItem item = new WorldMapItem(locationId, locationParentId, x, y, title, prices.ToArray());
                    worldMap.AddItem(item);
                }

                _state = SubState.Complete;

                Done();
            }
        }
    }
}
