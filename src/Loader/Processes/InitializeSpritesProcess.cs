/*
 * Loads sprites from Resources and groups numbered frames into sprite sequences, spreading the
 * work over frames with a small state machine. OnStart reads the texture list. OnUpdate first
 * loads up to 100 textures per frame into _sprites, keyed by sprite name. Next it reads the
 * framesets list into a queue of ProtoSpriteSequence entries. Then it resolves up to 80 queued
 * entries per frame from _sprites into _spriteSeqs. When the queue is empty, it builds the
 * SpritesStorage returned by Storage and calls Done.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

namespace Loader.Processes {
    public class InitializeSpritesProcess : Process {

        /// <summary>
        /// The states advance in declared order, and Idle is entered again after Done.
        /// </summary>
        enum SubState { Idle, LoadingSpriteAssets, LoadingFramesetsText, PackingSpriteSequences };

        SubState _state;
        int _idx;
        string[] _textureNames;
        readonly Dictionary<string, Sprite> _sprites;
        readonly Dictionary<string, SpriteSequence> _spriteSeqs;
        readonly Dictionary<string, TextAsset> _textAssets;
        /// <summary>
        /// Framesets parsed but not yet matched to sprites, consumed first-in first-out during
        /// packing.
        /// </summary>
        readonly Queue<ProtoSpriteSequence> _protoSpriteSeqs;
        SpritesStorage _storage;
        long _bytesTotal;

        /// <summary>
        /// Holds a sequence's id, size and frame count, given by the length of Sprites, until its
        /// frames are looked up by name.
        /// </summary>
        class ProtoSpriteSequence {
            public readonly Sprite[] Sprites;
            public string Id { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }

            public ProtoSpriteSequence(string id, int length, int width, int height) {
                Id = id;
                Width = width;
                Height = height;
                Sprites = new Sprite[length];
            }
        }

        public InitializeSpritesProcess()
            : base(1f) {
            _state = SubState.Idle;
            _idx = 0;
            _sprites = new Dictionary<string, Sprite>();
            _spriteSeqs = new Dictionary<string, SpriteSequence>();
            _protoSpriteSeqs = new Queue<ProtoSpriteSequence>();
            _textAssets = new Dictionary<string, TextAsset>();
            _bytesTotal = 0;
        }

        public override string Name {
            get {
                return "Sprites initializing";
            }
        }

        public override void OnStart() {
            // Runs only from Idle; a repeated OnStart in any other state does nothing.
            if (_state == SubState.Idle) {
                TextAsset texturesNames = Resources.Load<TextAsset>("Library/textures");
                _textureNames = null;
                if (texturesNames != null && !string.IsNullOrEmpty(texturesNames.text)) {
                    // Format: one resource path per line, with the total byte count on the last
                    // line. "a\nb\n12345" gives the names a and b and a _bytesTotal of 12345. CRLF
                    // endings are normalized first and empty lines are dropped.
                    string[] lines = texturesNames.text.Replace("\r\n", "\n").Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length > 0) {
                        _textureNames = new string[lines.Length - 1];
                        Array.Copy(lines, _textureNames, _textureNames.Length);
                        _bytesTotal = long.Parse(lines[lines.Length - 1]);
                    }
                }

                if (_textureNames == null) {
                    Debug.LogError("textures list undefined");
                }

                _idx = 0;
                _state = SubState.LoadingSpriteAssets;
            }
        }

        public override void OnUpdate() {
            Progress += (1f - Progress) / ProgressSpeed;

            if (_state == SubState.LoadingSpriteAssets) {
                while (_idx < _textureNames.Length) {
                    Sprite[] Loaded = Resources.LoadAll<Sprite>(_textureNames[_idx]);
                    foreach (Sprite sprite in Loaded) {
                        // On a duplicate sprite name, the first sprite loaded is kept and the
                        // later one is only logged.
                        if (!_sprites.ContainsKey(sprite.name)) {
                            _sprites.Add(sprite.name, sprite);
                        } else {
                            Debug.LogError("An element with the same key already exists in the dictionary: " + sprite.name);
                        }
                    }
                    // _idx is incremented before the test, so loading pauses after the 100th,
                    // 200th, and so on texture, and resumes from there next frame.
                    if (++_idx % 100 == 0) {
                        break;
                    }
                }

                if (_idx == _textureNames.Length) {
                    // The framesets asset is kept in _textAssets here, but the next state loads it
                    // again for parsing.
                    TextAsset framesetsLocal = Resources.Load<TextAsset>("Library/framesets");
                    if (framesetsLocal != null) {
                        _textAssets.Add("framesets", framesetsLocal);
                    }
                    _state = SubState.LoadingFramesetsText;
                }
            } else
            if (_state == SubState.LoadingFramesetsText) {
                TextAsset framesetsLocal = Resources.Load<TextAsset>("Library/framesets");

                if (framesetsLocal != null && !string.IsNullOrEmpty(framesetsLocal.text)) {
                    // Each line has the form "id;length;width;height". "walk;8;64;64" queues an
                    // 8-frame sequence of size 64x64.
                    string[] lines = framesetsLocal.text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines) {
                        string[] subs = line.Split(';');
                        if (subs.Length == 4) {
                            ProtoSpriteSequence protoSprite = new ProtoSpriteSequence(subs[0], int.Parse(subs[1]), int.Parse(subs[2]), int.Parse(subs[3]));
                            _protoSpriteSeqs.Enqueue(protoSprite);
                        } else {
                            Debug.LogError("error");
                            Error();
                        }
                    }

                    _state = SubState.PackingSpriteSequences;
                } else {
                    Debug.LogError("TextAssets load error");
                    Error();
                }
            }
            else
            if (_state == SubState.PackingSpriteSequences) {
                if (_protoSpriteSeqs.Count > 0) {
                    // _idx is reused here as a per-frame counter, capping each frame at 80
                    // sequences.
                    for (_idx = 0; _idx < 80 && _protoSpriteSeqs.Count > 0; ++_idx) {
                        ProtoSpriteSequence protoSprite = _protoSpriteSeqs.Dequeue();
                        for (int i = 0; i < protoSprite.Sprites.Length; ++i) {
                            // Frames are looked up by "id:index" starting at 0, so "walk" needs
                            // "walk:0" through "walk:7". A missing frame stops the process with
                            // Error.
                            string spriteName = protoSprite.Id + ":" + i;
                            if (_sprites.ContainsKey(spriteName)) {
                                Sprite sprite = _sprites[spriteName];
                                protoSprite.Sprites[i] = sprite;
                            } else {
                                Debug.LogError("error " + spriteName + " not found");
                                Error();
                                return;
                            }
                        }
                        // Dictionary.Add throws ArgumentException if two framesets share an id.
                        _spriteSeqs.Add(protoSprite.Id, new SpriteSequence(protoSprite.Sprites, protoSprite.Width, protoSprite.Height));
                    }

                    // In this state this overwrites the eased progress with the fraction packed so
                    // far. For example, 160 packed and 240 still queued gives 0.4.
                    Progress = (float)_spriteSeqs.Count / (float)(_spriteSeqs.Count + _protoSpriteSeqs.Count);
                } else {
                    _storage = new SpritesStorage(_sprites, _spriteSeqs);

                    _state = SubState.Idle;

                    Debug.Log("<color=yellow>Total images size: " + _bytesTotal + "</color>");

                    Done();
                }
            }
        }

        /// <summary>
        /// Null until packing completes and Done is called.
        /// </summary>
        public SpritesStorage Storage {
            get {
                return _storage;
            }
        }
    }
}
