/*
 * Downloads the library XML for one language and version and loads its items into the shared
 * LibraryContainer across several updates, using a state machine of download, linking and
 * building. Items with a most_parent_id are threaded into one linked chain per most parent,
 * ordered by parent_id. Items without one are added directly. A download or XML error sets the
 * error flag and fails the process.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Loader.Processes
{
	public class InitializeLibraryProcess : Process
	{
		private state _state = state.not_started;
		private bool _hasError = false;
        private float _progressCheckDelay = 0;

        private int _libraryVersion;
		private string _language;
		private readonly Library.LibraryContainer _library;
		WWW _www = null;
		XmlDocument _libraryXml = null;
		private Dictionary<string, ProtoLibraryItem> _relatives;
		private List<ProtoLibraryItem> _notRelatives;
		private readonly Dictionary<string, ProtoLibraryItem> _mostParents;
		
		/// <summary>
		/// A version of -1 and a null language mean the GlobalParams values, which are read in
		/// OnStart. Init on the shared container runs as soon as the process is constructed, not
		/// when it starts.
		/// </summary>
		public InitializeLibraryProcess(int libraryVersion = -1, string language = null)
			: base(1f)
		{
			_libraryVersion = libraryVersion;
			_language = language;

			_library = Singleton<Library.LibraryContainer>.Instance;
			_library.Init();

			_relatives = new Dictionary<string, ProtoLibraryItem>();
			_notRelatives = new List<ProtoLibraryItem>();
			_mostParents = new Dictionary<string, ProtoLibraryItem>();
		}

		public override string Name
		{
			get { return "Library initalizing"; }
		}

		public override void OnStart()
		{
			if (_language == null)
				_language = GlobalParams.LANGUAGE;
			if (_libraryVersion == -1)
				_libraryVersion = GlobalParams.VERSION_LIBRARY;
			// For example, language "EN" and version 12 give "xml/en/library_12.xml", which is
			// then appended to the content host.
			string url = "xml/"+_language.ToLower()+"/library_" + _libraryVersion.ToString() + ".xml";
			url = "https://content.example/ef/content/" + url;

			_state = state.loading_library_net;
			_www = new WWW(url);
		}

		public override void OnUpdate()
		{
			Progress += (1f-Progress)/ProgressSpeed;

			if (_state == state.loading_library_net)
			{
				// The request is polled on each update until it finishes. A transport error is
				// rethrown as XmlException, so one catch handles both it and bad XML.
				if (_www != null && _www.isDone)
				{
					_libraryXml = new XmlDocument();
					try
					{
						if (!string.IsNullOrEmpty(_www.error))
							throw new XmlException(_www.error);
						_libraryXml.LoadXml(_www.text);
					}
					catch (XmlException)
					{
						_hasError = true;
						_www.Dispose();
						_www = null;
						Error();
						return;
					}
					_www.Dispose();
					_www = null;
					_state = state.preparing_library;
				}
			}else if (_state == state.preparing_library)
			{
			    ProtoLibraryItem item = null, last = null;
				// _relatives maps each mostParentId to the current tail of its chain. A new item
				// is attached below that tail and then repositioned.
				XmlNode node = null, library = _libraryXml.SelectSingleNode("library");
				if (library != null)
				{
					for (node = library.FirstChild; node != null; node = node.NextSibling)
					{
						item = new ProtoLibraryItem(node);
						item.level = 1;
						if (!string.IsNullOrEmpty(item.mostParentId))
						{
							//relative
							if (_relatives.ContainsKey(item.mostParentId))
							{
								item.parent = _relatives[item.mostParentId];
								item.parent.child = item;
								item.level = item.parent.level + 1;
								// If the tail is the new item's direct parent, the item simply
								// becomes the new tail.
								if (item.parent.id == item.parentId)
								{
									_relatives[item.mostParentId] = item;
								}
								else
								{//item plant another
									// Otherwise the item swaps upward with each predecessor until
									// its direct parent is above it. Each swap lowers its level by
									// one and raises the displaced item's level by one. Example:
									// chain A(1)-B(2) plus C with parent A gives A(1)-C(2)-B(3),
									// and B stays the tail. If no predecessor matches, C ends at
									// the head with a null parent.
									while (item.parent != null && item.parent.id != item.parentId)
									{
										last = item.parent;
										if (last.parent != null) last.parent.child = item;
										item.parent = last.parent;
										if (item.child != null) item.child.parent = last;
										last.child = item.child;
										last.parent = item;
										item.child = last;
										item.level--;
										last.level++;
									}
								}
							}
							else
							{//has't item
								_relatives.Add(item.mostParentId, item);
							}

							if (item.id == item.mostParentId)
							{//this most parent, adding in quick access dictionary
								_mostParents.Add(item.id, item);
							}
						}
						else
						{//not relative
							_notRelatives.Add(item);
						}
					}
				}
				_state = state.parsing_library;
			}else if (_state == state.parsing_library)
			{
				foreach (ProtoLibraryItem protoItem in _notRelatives)
				{
					_library.AddItem(new LibraryItem(protoItem));
				}

				List<LibraryItem> lastItems = new List<LibraryItem>();
				ProtoLibraryItem protoLastItem = null;
				ProtoLibraryItem mostP;

				// Each chain is walked from tail to head. Every item gets the chain's most parent
				// item (null if no item had that id) and its own LibraryItem.
				foreach (var _relative in _relatives)
				{
					protoLastItem = _relative.Value;
					mostP = !_mostParents.ContainsKey(protoLastItem.mostParentId) ? null : _mostParents[protoLastItem.mostParentId];
					while (protoLastItem != null)
					{
						protoLastItem.mostParent = mostP;
						protoLastItem.libraryItem = new LibraryItem(protoLastItem);
						lastItems.Add(protoLastItem.libraryItem);
						protoLastItem = protoLastItem.parent;
					}
				}

				// Parents and children are filled in a second pass, after every chain item already
				// has its LibraryItem.
				foreach (var lastItem in lastItems)
				{
					lastItem.FillParentsAndChild();
					_library.AddItem(lastItem);
				}

				// Only the working collections are released; _mostParents is kept.
				_notRelatives.Clear();
				_notRelatives = null;
				_relatives.Clear();
				_relatives = null;
				_state = state.complete;
				Done();
			}
		}


		public override bool isDone
		{
			get { return _state == state.complete; }
		}
		public override bool hasError
		{
				get { return _hasError; }
		}

        public override float progressCheckDelay
        {
            get { return _progressCheckDelay; }
        }

        public Library.LibraryContainer library
		{
			get { return _library; }
		}

		/// <summary>
		/// A missing attribute becomes an empty string. An empty most_parent_id marks a stand-alone
		/// item that isn't chained.
		/// </summary>
		public class ProtoLibraryItem
		{
			public readonly string id, parentId, mostParentId;
			public readonly XmlNode node;

			public ProtoLibraryItem mostParent, parent, child;
			public int level;
			public LibraryItem libraryItem;

			public ProtoLibraryItem(XmlNode node)
			{
				this.node = node;
				XmlAttributeCollection attributes = node.Attributes;
				id = attributes["id"] == null ? string.Empty : attributes["id"].Value;
				parentId = attributes["parent_id"] == null ? string.Empty : attributes["parent_id"].Value;
				mostParentId = attributes["most_parent_id"] == null ? string.Empty : attributes["most_parent_id"].Value;

				mostParent = parent = child = null;
				level = 1;
				libraryItem = null;
			}
		}

		private enum state
		{
			not_started,
			loading_library_net,
			preparing_library,
			parsing_library,
			complete
		}
	}
}
