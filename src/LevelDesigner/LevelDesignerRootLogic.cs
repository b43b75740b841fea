/*
 * Drives the level designer scene. At start-up it wires the toolbar buttons and side panels. It
 * keeps a list of open documents, at most one of which is current, and each frame it routes tool,
 * camera and keyboard input to the current document's current section. In each editing path here,
 * the undo state is pushed onto the document's undo queue before the change, so the state records
 * what existed beforehand. Saving, closing and quitting are chained through callbacks of spawned
 * dialog prefabs, and each document's Dirty flag decides when a prompt is needed. Level scenes
 * come from a LevelCache and are unloaded once no open document refers to them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

namespace LevelDesigner
{
    /// <summary>
    /// Root component of the designer. Every handler below works on currentDocument, and most of
    /// them do nothing when it is null.
    /// </summary>
    public class LevelDesignerRootLogic : MonoBehaviour
    {
        public CanvasGroup mainCanvasGroup = null;
        public GameObject documentGrids = null;
        public Button newButton = null;
        public Button openButton = null;
        public Button saveButton = null;
        public Button saveAsButton = null;
        public Button autocompleteButton = null;
        public Button debugOpenButton = null;
        public Button settingsButton = null;

        public Button quitButton = null;

        /// <summary>
        /// Instantiated once in Start and cast to GameObject, so it must be a GameObject prefab
        /// carrying a LineGridLogic.
        /// </summary>
        public Object lineGridPrefab = null;
        public FileTabsLogic fileTabsLogic = null;
        public ToolPaletteLogic toolPaletteLogic = null;
        public SectionListLogic sectionListLogic = null;
        public LayerListLogic layerListLogic = null;
        public HistoryDialogLogic historyDialogLogic = null;
        public ObjectPaletteLogic objectPaletteLogic = null;
        public SectionPrefsDialogBoxLogic sectionPrefsDialogBoxLogic = null;
        public LevelPrefsDialogBoxLogic levelPrefsDialogBoxLogic = null;
        public Object orientedQuadPrefab = null;
        public Object fileDialogCanvasPrefab = null;
        public Object errorPopupCanvasPrefab = null;
        public Object multiChoicePromptCanvasPrefab = null;
        public Object sectionViewPrefab = null;
        public Object levelFileSelectCanvasPrefab = null;
        public GameObject noFileOpenedText = null;

        
        public Button debugButton = null;
        public Text debugText = null;

        public GameObject selectionDragRectangle = null;
        public Object selectionQuadPrefab = null;
        public Color selectionQuadValidColor;
        public Color selectionQuadInvalidColor;

        /// <summary>
        /// Single grid overlay shared by all documents. Update moves it onto the current section
        /// each frame and hides it when no document is open.
        /// </summary>
        LineGridLogic lineGrid = null;

        /// <summary>
        /// Added as a component in Start rather than assigned in the inspector, so it is null until
        /// Start runs.
        /// </summary>
        [HideInInspector]
        public LevelCache levelCache = null;

        /// <summary>
        /// One clipboard for the whole designer, so content copied in one document can be pasted
        /// into another.
        /// </summary>
        public Clipboard clipboard; 

        /// <summary>
        /// Open documents in tab order. CloseDocument relies on this order to pick a neighbour when
        /// the current document is closed.
        /// </summary>
        List<Document> documents = new List<Document>();

        /// <summary>
        /// Null when no document is open. Change it only through SwitchToDocument or CloseDocument,
        /// which also refresh the panels and level roots.
        /// </summary>
        Document currentDocument = null;

        /// <summary>
        /// Backing field for Locked. Write it through the property so the canvas interactable state
        /// stays in step.
        /// </summary>
        bool locked = false;

        /// <summary>
        /// Set just before Application.Quit so the OnApplicationQuit call that follows is let
        /// through instead of being cancelled again.
        /// </summary>
        bool quitRequested = false;

        /// <summary>
        /// Appended to save paths that lack it; the file dialogs filter on the matching "*.txt"
        /// pattern.
        /// </summary>
        public const string levelExtension = ".txt";

        void Start()
        {
            newButton.onClick.AddListener(OnClickNew);
            openButton.onClick.AddListener(OnClickOpen);
            saveButton.onClick.AddListener(OnClickSave);
            saveAsButton.onClick.AddListener(OnClickSaveAs);
            autocompleteButton.onClick.AddListener(OnClickAutocomplete);
            debugOpenButton.onClick.AddListener(OnClickDebugOpenButton);
            settingsButton.onClick.AddListener(OnClickSettingsButton);
            quitButton.onClick.AddListener(OnClickQuit);
            debugButton.onClick.AddListener(OnClickDebugButton);

            // Must run before the line grid is initialized below, because that call reads
            // TileGridResources.tileSize.
            Game.TileGridResources.Init();

            // OnToolChange is handed over here so that switching icons disables the old tool and
            // enables the new one.
            toolPaletteLogic.Initialize(this, OnToolChange);

            Sprite gearIcon = ResourcesUtility.Load<Sprite>("Textures/gear_small");
            toolPaletteLogic.AddIcon<Tools.Pencil>("Pencil", ResourcesUtility.Load<Sprite>("Textures/Level Designer/pen_icon"));
            toolPaletteLogic.AddIcon<Tools.Wand>("Wand", ResourcesUtility.Load<Sprite>("Textures/Level Designer/wand_icon"));
            toolPaletteLogic.AddIcon<Tools.SelectionRectangle>("Selection Rectangle", ResourcesUtility.Load<Sprite>("Textures/Level Designer/select_icon"));
            toolPaletteLogic.AddIcon<Tools.Move>("Move", ResourcesUtility.Load<Sprite>("Textures/Level Designer/move_icon"));

            // Created before any document can be opened, because loading documents and levels goes
            // through this cache.
            levelCache = gameObject.AddComponent<LevelCache>();
            clipboard = new Clipboard();

            // The section list reports every user action back through these seven callbacks; the
            // order must match its Initialize signature.
            sectionListLogic.Initialize(OnSelectSection, OnPointFiveToggleChange, OnPointFiveAmountChange, OnClickNewSection, OnClickDeleteSection, OnClickBrowseLevelButton, OnClickSectionProperties);
            sectionPrefsDialogBoxLogic.gameObject.SetActive(false);
            levelPrefsDialogBoxLogic.gameObject.SetActive(false);

            layerListLogic.Initialize(OnSelectLayer, OnLayerVisibilityToggle);

            objectPaletteLogic.Initialize();

            historyDialogLogic.Initialize(this);

            lineGrid = ((GameObject)Instantiate(lineGridPrefab)).GetComponent<LineGridLogic>();
            lineGrid.Initialize(-5, 5, Game.TileGridResources.tileSize);

            Instantiate(errorPopupCanvasPrefab);

            // Puts the UI into its "no file opened" state, since SwitchToDocument runs its body
            // when currentDocument is null even if the argument is null too.
            SwitchToDocument(null);

            // Open up level designer documents that had been opening before play-testing this level.
            if (App.StaticGameData.goBackToLevelDesigner)
            {
                // The flag is cleared before reopening, so a later return to this scene that was
                // not triggered by a play-test does not reopen the files again.
                App.StaticGameData.goBackToLevelDesigner = false;
                if (App.StaticGameData.levelDesignerFileList != null)
                {
                    foreach (string filePath in App.StaticGameData.levelDesignerFileList)
                    {
                        // Paths saved by RunLevel are reopened in their old order.
                        // RequestOpenDocument skips a null or no-longer-existing path because
                        // File.Exists returns false for it.
                        RequestOpenDocument(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// The old section's layers are hidden before the index changes, because CurrentSection is
        /// resolved from currentSectionIdx. An idx of -1 leaves no section shown and skips the
        /// display refresh.
        /// </summary>
        public void OnSelectSection(int idx)
        {
            if (currentDocument != null)
            {
                var cur = currentDocument.CurrentSection;
                if (cur != null)
                {
                    cur.HideLayers();
                }

                currentDocument.currentSectionIdx = idx;
                if (idx != -1)
                {
                    var curSection = currentDocument.CurrentSection;
                    if (curSection != null)
                    {
                        sectionListLogic.UpdatePointFiveToggles(currentDocument);
                        curSection.ShowLayers();
                        layerListLogic.UpdateLayerVisibilityButtonSprites(curSection);
                        // Rebinds the section properties dialog to the newly selected index so
                        // that it edits this section's prefs.
                        sectionPrefsDialogBoxLogic.Initialize(this, idx, curSection.sectionPrefs);

                        SnapCameraToSection(curSection);
                    }
                    else
                    {
                        Debug.LogError("Couldn't update display: Current section not set.");
                    }
                }
            }
        }

        /// <summary>
        /// Toggle index i selects one of the two half-tile offsets (entry 0 or 1 of
        /// pointFiveOffset).
        /// </summary>
        public void OnPointFiveToggleChange(int i, bool value)
        {
            if (currentDocument != null)
            {
                currentDocument.Dirty = true;

                SectionViewLogic s = currentDocument.CurrentSection;
                // Copies both current offsets into a new array before the change, so the undo
                // state keeps the old pair rather than a reference to the live array.
                Undo.ChangePointFiveOffsets state = new Undo.ChangePointFiveOffsets(currentDocument.undoQueue, new bool[]{ s.pointFiveOffset[0], s.pointFiveOffset[1] });
                currentDocument.undoQueue.PushUndoState(state);

                // The new value is read from the section list's toggle at index i.
                s.pointFiveOffset[i] = sectionListLogic.pointFiveOffsetToggles[i].isOn;
                s.UpdateGridOffsets();
            }
        }

        /// <summary>
        /// An i of 0 sets the X amount; any other value of i sets the Y amount. The grid offsets
        /// are then recomputed from the new amount.
        /// </summary>
        public void OnPointFiveAmountChange(int i, int value)
        {
            if (currentDocument != null)
            {
                currentDocument.Dirty = true;

                SectionViewLogic s = currentDocument.CurrentSection;
                if (i == 0)
                {
                    s.pointFiveOffsetXAmount = value;
                }
                else
                {
                    s.pointFiveOffsetYAmount = value;
                }

                s.UpdateGridOffsets();
            }
        }


        public void SnapCameraToCurrentSection()
        {
            if (currentDocument != null)
            {
                SnapCameraToSection(currentDocument.CurrentSection);
            }
        }

        /// <summary>
        /// Restores the camera pose stored on the section. A null section resets the camera to the
        /// origin with identity rotation and a field of view of 20.
        /// </summary>
        private void SnapCameraToSection(SectionViewLogic section)
        {
            if (section != null)
            {
                Camera.main.transform.rotation = section.cameraRotation;
                Camera.main.transform.position = section.cameraPosition;
                // A stored field of view of zero or less leaves the camera's current field of view
                // unchanged.
                if (section.cameraFOV > 0.0f)
                {
                    Camera.main.fieldOfView = section.cameraFOV;
                }
            }
            else
            {
                Camera.main.transform.position = Vector3.zero;
                Camera.main.transform.rotation = Quaternion.identity;
                Camera.main.fieldOfView = 20.0f;
            }
        }

        /// <summary>
        /// Runs per frame. The grid follows the section, the active tool gets input, the mouse
        /// wheel zooms and keyboard shortcuts are handled. Tool and shortcut input is skipped while
        /// Locked or when the document has no current section.
        /// </summary>
        void Update()
        {
            if (currentDocument != null)
            {
                var curSection = currentDocument.CurrentSection;

                if (curSection != null)
                {
                    lineGrid.gameObject.SetActive(true);

                    lineGrid.transform.position = curSection.transform.position;
                    lineGrid.transform.rotation = curSection.transform.rotation;
                }

                if (!Locked && curSection != null)
                {
                    // Tool input
                    toolPaletteLogic.SelectedIcon.tool.Update();
                }

                // Scrolling is ignored while the pointer is over a UI element, so wheel input on a
                // panel does not move the camera.
                if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                // Camera input
                    float scroll = Input.GetAxis("Mouse ScrollWheel");
                    if (scroll != 0f)
                    {
                        // Only the sign of the scroll is used. Any nonzero wheel delta moves the
                        // camera a fixed 5 units along its forward axis, forward for positive and
                        // back for negative.
                        Camera.main.transform.position += Mathf.Sign(scroll) * Camera.main.transform.forward * 5.0f;
                    }
                }

                if (!Locked && curSection != null)
                {
                    // Keyboard shortcut input
                    if (Input.GetKeyDown(KeyCode.C))
                    {
                        // The second argument separates copy (false) from cut (true, for the X key
                        // below).
                        clipboard.CopyCurrentSelection(curSection, false);
                    }
                    if (Input.GetKeyDown(KeyCode.X))
                    {
                        clipboard.CopyCurrentSelection(curSection, true);
                    }
                    if (Input.GetKeyDown(KeyCode.V))
                    {
                        clipboard.PasteClipboardData(curSection);
                        // After pasting, the Move tool is selected so the pasted content can be
                        // positioned right away.
                        toolPaletteLogic.SelectIcon("Move");
                    }

                    if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                    {
                        DeselectAll();
                    }

                    if (Input.GetKeyDown(KeyCode.A))
                    {
                        SelectAll();
                    }

                    if (Input.GetKeyDown(KeyCode.Delete))
                    {
                        DeleteCurrentSelection();
                    }

                    if (Input.GetKeyDown(KeyCode.Z))
                    {
                        currentDocument.undoQueue.Undo();
                    }
                    if (Input.GetKeyDown(KeyCode.Y))
                    {
                        currentDocument.undoQueue.Redo();
                    }
                }

                // Releasing Space marks the document dirty. This check is outside the Locked test,
                // so it also applies while the designer is locked.
                if (Input.GetKeyUp(KeyCode.Space))
                {
                    currentDocument.Dirty = true;
                }
            }
            else
            {
                lineGrid.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Has two paths. An active floating selection buffer is discarded whole; otherwise the
        /// selected tiles are cleared and then deselected, with both steps recorded as undo states.
        /// </summary>
        public void DeleteCurrentSelection()
        {
            if (currentDocument.CurrentSection != null)
            {
                // If a selection buffer is active, just destroy it.
                if (currentDocument.CurrentSection.currentSelectionBuffer != null)
                {
                    // The buffer's contents are captured in an undo state before it is destroyed,
                    // so undo can bring it back.
                    Undo.UndoState state =
                        new Undo.DestroySelectionBuffer(currentDocument.undoQueue, currentDocument.CurrentSection)
                        .SetFriendlyName("Destroy Selection Buffer");
                    currentDocument.undoQueue.PushUndoState(state);

                    currentDocument.CurrentSection.DestroySelectionBuffer();
                }
                else
                {
                    // Only delete when there's something to delete.
                    if (currentDocument.CurrentSection.selectionGrid.HasNonEmptyTiles())
                    {
                        // "Snapshot" the section state.
                        Undo.UndoState state =
                            new Undo.ChangeSection(currentDocument.undoQueue, currentDocument.CurrentSection)
                            .SetFriendlyName("Clear Tiles");
                        // Pushed before the clear, so the snapshot keeps the tiles that are about
                        // to be removed.
                        currentDocument.undoQueue.PushUndoState(state);

                        // Delete selected area.
                        var oldTiles = currentDocument.CurrentSection.ClearSelectedArea();
                        // The document is marked dirty only if at least one tile was removed, e.g.
                        // a selection that covered only empty cells leaves Dirty as it was.
                        if (oldTiles > 0)
                        {
                            currentDocument.Dirty = true;
                        }

                        // Deselect (destroyed) tiles.
                        // This is a minor step since it can be done without modifying the state's data (i.e. `currentDocument.sections`).
                        Undo.UndoState otherState =
                            new Undo.ChangeSelection(currentDocument.undoQueue, currentDocument.CurrentSection)
                            .SetFriendlyName("Deselect All")
                            .MakeMinorStep();
                        currentDocument.undoQueue.PushUndoState(otherState);

                        // Could've also used `DeselectAll` here.
                        currentDocument.CurrentSection.selectionGrid.ClearAllTiles();
                    }
                }
            }
        }

        /// <summary>
        /// Any existing selection is dropped first without its own undo state. The ChangeSelection
        /// state is then recorded from that deselected state before every tile is selected.
        /// </summary>
        public void SelectAll()
        {
            if (currentDocument.CurrentSection.selectionGrid.HasNonEmptyTiles())
            {
                currentDocument.CurrentSection.DeselectTiles();
            }
            Undo.ChangeSelection state = new Undo.ChangeSelection(currentDocument.undoQueue, currentDocument.CurrentSection);
            state.friendlyName = "Select All";
            currentDocument.undoQueue.PushUndoState(state);

            currentDocument.CurrentSection.SelectAllTiles();
        }

        // Deselects all overlapping grids.
        public void DeselectAll()
        {
            if (currentDocument != null && currentDocument.CurrentSection != null)
            {
                // Finish selection first if necessary.
                if (currentDocument.CurrentSection.currentSelectionBuffer != null)
                {
                    // Applies the floating buffer to the section before deselecting, so moved or
                    // pasted tiles are placed rather than lost.
                    FinishSelection();
                }

                // Only push an undo state if there's something to deselect.
                if (currentDocument.CurrentSection.selectionGrid.HasNonEmptyTiles())
                {
                    Undo.ChangeSelection state = new Undo.ChangeSelection(currentDocument.undoQueue, currentDocument.CurrentSection).SetFriendlyName("Deselect All");
                    currentDocument.undoQueue.PushUndoState(state);

                    currentDocument.CurrentSection.DeselectTiles();
                }
            }
        }

        public void FinishSelection()
        {
            // Recorded as a minor step before the buffer is applied, so undo can restore the
            // unapplied buffer.
            Undo.UndoState state = new Undo.FinishSelectionBuffer(currentDocument.undoQueue, currentDocument.CurrentSection).SetFriendlyName("Finish Selection").MakeMinorStep();
            currentDocument.undoQueue.PushUndoState(state);

            currentDocument.CurrentSection.ApplyCurrentSelectionBuffer();
        }

        /// <summary>
        /// Creates an untitled document with a unique name, opens a tab for it, makes it current
        /// and gives it one section. The undo queue is then purged and Dirty cleared, so a fresh
        /// document cannot undo its first section and needs no save prompt.
        /// </summary>
        private void OnClickNew()
        {
            // Determine doc's file name
            Document doc = CreateDocument("Untitled", null);
            string fileNameFormat = doc.fileName + " ";
            // Numbering starts at 2. With "Untitled" and "Untitled 2" already open, the loop tries
            // "Untitled 2", then takes "Untitled 3".
            int i = 2;
            while (DocumentNameTaken(doc.fileName))
            {
                doc.fileName = fileNameFormat + (i++);
            }

            // Shows the editing panels again when this is the first document after none were open.
            if (documents.Count == 0)
            {
                NoFileOpened = false;
            }

            documents.Add(doc);
            AddDocumentTab(doc);
            SwitchToDocument(doc);

            // Needs the document to be current already, because OnClickNewSection and
            // CreateSection work on currentDocument.
            OnClickNewSection();
            doc.undoQueue.Purge();
            doc.Dirty = false;
        }


        /// <summary>
        /// Exact, case-sensitive comparison against the display names of open documents. Files on
        /// disk are not checked.
        /// </summary>
        private bool DocumentNameTaken(string name)
        {
            foreach (Document doc in documents)
            {
                if (doc.fileName == name)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnClickOpen()
        {
            SpawnFileDialog("Select a file to open", GetLastOpenedFileDirectory(), null, "*.txt", RequestOpenDocument, null, FileDialogLogic.FileDialogMode.Open, false);
        }


        /// <summary>
        /// Instantiates the dialog prefab, which must contain a child named "FileDialog". It wraps
        /// both callbacks so that only the first select or cancel event acts and destroys the
        /// container. Either callback may be null.
        /// </summary>
        private void SpawnFileDialog(string title, string browsePath, string initialFilename, string extensionFilter, UnityAction<string> onFileSelectedCallback, UnityAction onCancelCallback, FileDialogLogic.FileDialogMode fileDialogMode, bool warnOnOverwrite)
        {
            var container = Instantiate(fileDialogCanvasPrefab) as GameObject;
            GameObject fileDialog = container.transform.Find("FileDialog").gameObject;
            // Captured by both lambdas, so a select after a cancel (or the reverse) is ignored
            // once the container has been destroyed.
            bool triggered = false;
            var logic = fileDialog.GetComponent<FileDialogLogic>();

            // Need wrappers because our functions passed in can(but isn't required to) take in different
            //  args than what's passed into us.
            //  The args that we pass to them will be ignored.
            logic.Initialize(title, browsePath, initialFilename, extensionFilter, (path) =>
            {
                if (!triggered)
                {
                    if (onFileSelectedCallback != null)
                    {
                        onFileSelectedCallback(path);
                    }

                    Destroy(container);

                    triggered = true;
                }
            }, () =>
            {
                if (!triggered)
                {

                    if (onCancelCallback != null)
                    {
                        onCancelCallback();
                    }

                    Destroy(container);

                    triggered = true;
                }
            },
            fileDialogMode,
            warnOnOverwrite);
        }


        /// <summary>
        /// A path that does not exist is ignored without any message. A file that fails to load is
        /// logged and not added to the open documents.
        /// </summary>
        private void RequestOpenDocument(string filePath)
        {
            if (File.Exists(filePath))
            {
                // The tab name is the file name with its extension, e.g. "level1.txt".
                Document newDoc = CreateDocument(Path.GetFileName(filePath), filePath);
                App.EditorTools.RefreshAssets();
                if (newDoc.LoadFromFile())
                {
                    if (documents.Count == 0)
                    {
                        NoFileOpened = false;
                    }

                    // remember this file as the last opened directory.
                    PlayerPrefs.SetString("LastOpenedFile", filePath);
                    PlayerPrefs.Save();

                    documents.Add(newDoc);
                    AddDocumentTab(newDoc);
                    SwitchToDocument(newDoc);
                    // Loading may push undo states, so the queue is purged and Dirty reset after
                    // the switch; a freshly opened file then starts clean.
                    newDoc.undoQueue.Purge();
                    newDoc.Dirty = false;
                }
                else
                {
                    Debug.LogError("The requested document could not be opened.");
                }
            }
        }

        /// <summary>
        /// Builds a document and hooks its level-info and dirty-state callbacks to this class and
        /// the tab strip. It also gives the document its own "DocumentGrid" GameObject under
        /// documentGrids.
        /// </summary>
        private Document CreateDocument(string fileName, string filePath)
        {
            Document doc = new Document();
            doc.fileName = fileName;
            doc.filePath = filePath;
            doc.onLevelInfoChanged = OnLevelInfoChanged;
            // The lambda captures doc, so every document updates the dirty marker on its own tab.
            doc.onDirtyStateChange = () =>
            {
                fileTabsLogic.OnUpdateDirtyFlag(doc, doc.Dirty);
            };

            GameObject documentGrid = new GameObject("DocumentGrid");
            documentGrid.transform.SetParent(documentGrids.transform);

            doc.Initialize(this, documentGrid);
            return doc;
        }

        /// <summary>
        /// Updates the section list's level label only for the current document, showing "None"
        /// when no level scene is set.
        /// </summary>
        private void OnLevelInfoChanged()
        {
            if (currentDocument != null)
            {
                if (currentDocument.levelInfo != null)
                {
                    sectionListLogic.levelFileNameText.text = currentDocument.levelInfo.levelSceneName;
                }
                else
                {
                    sectionListLogic.levelFileNameText.text = "None";
                }
            }
        }

        private void AddDocumentTab(Document doc)
        {
            fileTabsLogic.AddTab(doc, GetDocumentTabClickCallback(doc), GetDocumentTabClickCloseCallback(doc));
        }

        /// <summary>
        /// Each returned closure keeps its own doc, so clicking a tab always switches to the
        /// document that tab was created for.
        /// </summary>
        private UnityAction GetDocumentTabClickCallback(Document doc)
        {
            return () =>
            {
                SwitchToDocument(doc);
            };
        }

        private UnityAction GetDocumentTabClickCloseCallback(Document doc)
        {
            return () =>
            {
                OnClickCloseDocumentTab(doc);
            };
        }

        /// <summary>
        /// Closes a clean document at once. A dirty one gets a prompt: Yes saves and then closes,
        /// No closes without saving, and Cancel maps to (false, false), which does nothing.
        /// </summary>
        private void OnClickCloseDocumentTab(Document doc)
        {
            // Save before closing tab?
            if (doc.Dirty)
            {
                SpawnYesNoCancelBox("Confirmation", "Save before closing?",
                    GetSaveBeforeClosingPromptCallback(doc, true, true),
                    GetSaveBeforeClosingPromptCallback(doc, false, true),
                    GetSaveBeforeClosingPromptCallback(doc, false, false));
            }
            else
            {
                CloseDocument(doc);
            }
        }

        /// <summary>
        /// When saveFile is set, closing is left to SaveDocument. That may be deferred until a Save
        /// As dialog is confirmed, and it does not happen if that dialog is cancelled.
        /// </summary>
        private UnityAction GetSaveBeforeClosingPromptCallback(Document doc, bool saveFile, bool closeFile)
        {
            return () =>
            {
                if (saveFile)
                {
                    SaveDocument(doc, closeFile);
                }
                else if (closeFile)
                {
                    CloseDocument(doc);
                }
            };
        }

        // Called by OnClickCloseDocumentTab when no changes have been made, and
        // from the save before closing prompt when the user selects either saving
        // or declining to save before closing.
        private void CloseDocument(Document doc)
        {
            // Destroys the document's section objects before removing it from the list and the tab
            // strip.
            if (doc.sectionRoot != null)
            {
                GameObject.Destroy(doc.sectionRoot);
                doc.sectionRoot = null;
            }

            fileTabsLogic.CloseTab(doc);
            int idx = documents.IndexOf(doc);
            documents.RemoveAt(idx);
            // currentDocument is set to null before switching, so SwitchToDocument skips its
            // old-document steps. For that reason the level roots are swapped here by hand: the
            // old one is deactivated first, so a level shared by both documents ends up active.
            if (currentDocument == doc)
            {
                currentDocument = null;
                if (documents.Count == 0)
                {
                    SwitchToDocument(null);
                }
                else
                {
                    // After RemoveAt, idx points at the document that followed the closed one.
                    // Closing B in [A, B, C] selects A; closing A selects B, which now sits at
                    // index 0.
                    Document nextDoc = documents[(idx > 0) ? (idx - 1) : idx];
                    if (doc.levelInfo != null)
                    {
                        doc.levelInfo.levelRoot.SetActive(false);
                    }
                    if (nextDoc.levelInfo != null)
                    {
                        nextDoc.levelInfo.levelRoot.SetActive(true);
                    }
                    SwitchToDocument(nextDoc);
                }
            }

            // Collects the level of every document still open so the cache can unload any level
            // that none of them use.
            HashSet<LevelCache.LevelInfo> levelToKeep = new HashSet<LevelCache.LevelInfo>();
            foreach (var d in documents)
            {
                if (d.levelInfo != null)
                {
                    levelToKeep.Add(d.levelInfo);
                }
            }
            levelCache.UnloadUnusedLevels(levelToKeep);
        }

        /// <summary>
        /// Runs when the target differs from the current document or no document is current, so
        /// SwitchToDocument(null) still refreshes the UI from Start. The level roots are swapped
        /// only when both documents exist and their levels differ.
        /// </summary>
        private void SwitchToDocument(Document doc)
        {
            if (currentDocument != doc || currentDocument == null)
            {
                if (currentDocument != null && currentDocument.levelInfo != doc.levelInfo)
                {
                    if (currentDocument.levelInfo != null)
                    {
                        currentDocument.levelInfo.levelRoot.SetActive(false);
                    }

                    if (doc.levelInfo != null)
                    {
                        doc.levelInfo.levelRoot.SetActive(true);
                    }
                }

                // The outgoing document keeps its current section index, but the section's layers
                // are hidden so they do not show in the document being switched to.
                if (currentDocument != null && currentDocument.CurrentSection != null)
                {
                    // For old document...
                    currentDocument.CurrentSection.HideLayers();
                    sectionPrefsDialogBoxLogic.Initialize(this, currentDocument.currentSectionIdx, currentDocument.CurrentSection.sectionPrefs);
                }
                currentDocument = doc;
                sectionListLogic.OnDocumentSwitch(doc);
                historyDialogLogic.OnDocumentSwitch(doc);
                if (doc != null)
                {
                    // Clearing NoFileOpened here re-enables the panels before the tab is
                    // highlighted.
                    NoFileOpened = false;
                    fileTabsLogic.SetSelectedTab(doc);
                }
                else
                {
                    NoFileOpened = true;
                }
            }
        }

        /// <summary>
        /// Writes to the existing path when the document has one and the file still exists on disk.
        /// Otherwise it falls back to Save As, e.g. for a new document or a file deleted since it
        /// was opened.
        /// </summary>
        private void SaveDocument(Document doc, bool closeFile)
        {
            if (doc != null)
            {
                if (doc.filePath != null && File.Exists(doc.filePath))
                {
                    if (doc.CurrentSection != null)
                    {
                        // Tiles are deselected before serializing, so no selection state goes into
                        // the saved file.
                        doc.CurrentSection.DeselectTiles();
                    }
                    WriteToFile(doc.filePath, doc.GetSaveString());
                    doc.Dirty = false;

                    if (closeFile)
                    {
                        CloseDocument(doc);
                    }
                }
                else
                {
                    SaveDocumentAs(doc, closeFile);
                }
            }
        }

        /// <summary>
        /// Offers the document name, with the level extension added, as the default, e.g. "Untitled
        /// 2" becomes "Untitled 2.txt". The dialog has no cancel callback, so a requested close is
        /// dropped if the user cancels.
        /// </summary>
        private void SaveDocumentAs(Document doc, bool closeFile)
        {
            string initialFilename = doc.fileName;
            if (!initialFilename.EndsWith(levelExtension))
            {
                initialFilename += levelExtension;
            }
            SpawnFileDialog("Save \"" + Path.GetFileNameWithoutExtension(initialFilename) + "\" As...",
             GetLastOpenedFileDirectory(),
             initialFilename,
             "*.txt",
             (path) =>
             {
                 ConfirmSaveAs(doc, path);

                 if (closeFile)
                 {
                     CloseDocument(doc);
                 }
             },
             null,
             FileDialogLogic.FileDialogMode.Save, true);
        }

        /// <summary>
        /// Returns the folder of the last successfully opened file. When none is stored,
        /// PlayerPrefs.GetString returns an empty string and this returns null.
        /// </summary>
        private string GetLastOpenedFileDirectory()
        {
            string lastOpenedFile = PlayerPrefs.GetString("LastOpenedFile");
            if (!StringUtility.NullOrEmpty(lastOpenedFile))
            {
                lastOpenedFile = Path.GetDirectoryName(lastOpenedFile);
            }
            else
            {
                lastOpenedFile = null;
            }
            return lastOpenedFile;
        }

        /// <summary>
        /// Adds the extension if missing, e.g. "maps/a" becomes "maps/a.txt". The file is written
        /// before the document's path and name change, so if the write throws the document keeps
        /// its old path and stays dirty.
        /// </summary>
        private void ConfirmSaveAs(Document doc, string path)
        {
            if (!path.EndsWith(levelExtension))
            {
                path += levelExtension;
            }
            WriteToFile(path, doc.GetSaveString());
            doc.Dirty = false;
            doc.filePath = path;
            doc.fileName = Path.GetFileName(path);

            fileTabsLogic.UpdateTabText(doc);
        }

        /// <summary>
        /// File.CreateText creates the file or overwrites an existing one. Errors are logged and
        /// rethrown to the caller, and the asset refresh in finally runs whether or not the write
        /// succeeded.
        /// </summary>
        private void WriteToFile(string filePath, string data)
        {
            try
            {
                FileInfo file = new FileInfo(filePath);
                StreamWriter writer = file.CreateText();

                writer.Write(data);
                writer.Close();
            }
            catch(System.Exception)
            {
                Debug.LogError("Error writing file: " + filePath);
                throw;
            }
            finally
            {
                App.EditorTools.RefreshAssets();
            }
        }

        /// <summary>
        /// Opens the level picker. On confirm it records the current level scene name as an undo
        /// state, then loads the chosen scene. Both confirm and cancel destroy the picker canvas.
        /// </summary>
        private void OnClickBrowseLevelButton()
        {
            var canvas = Instantiate(levelFileSelectCanvasPrefab) as GameObject;
            var logic = canvas.GetComponent<LevelFileSelectCanvasLogic>();

            if (currentDocument != null)
            {
                string oldSceneName = null;
                if (currentDocument.levelInfo != null)
                {
                    oldSceneName = currentDocument.levelInfo.levelSceneName;
                }
                logic.Initialize(oldSceneName, (selectedSceneName) =>
                {
                    Destroy(canvas);

                    Undo.UndoState setLevelState = new Undo.SetLevelScene(currentDocument.undoQueue, currentDocument.GetLevelSceneName()).SetFriendlyName("Set Level Scene");
                    currentDocument.undoQueue.PushUndoState(setLevelState);

                    SetCurrentLevelByName(selectedSceneName);
                }, () =>
                {
                    Destroy(canvas);
                });
            }
        }

        /// <summary>
        /// A null scene name clears the document's level through OnLevelLoaded(null) without
        /// touching the cache.
        /// </summary>
        public void SetCurrentLevelByName(string sceneName)
        {
            if (sceneName != null)
            {
                RequestLoadLevelScene(sceneName);
            }
            else
            {
                OnLevelLoaded(null);
            }
        }

        /// <summary>
        /// Scenes that Application.CanStreamedLevelBeLoaded rejects, such as scenes missing from
        /// the build settings, produce an error box instead of a load request.
        /// </summary>
        private void RequestLoadLevelScene(string sceneName)
        {
            if (Application.CanStreamedLevelBeLoaded(sceneName))
            {

                levelCache.LoadLevelScene(sceneName, OnLevelLoaded);
            }
            else
            {
                SpawnMessageBox("Error", "Could not load \"" + sceneName + "\" -- check that the file exists and was added to the Unity build settings.", null);
            }
        }

        /// <summary>
        /// Applies a loaded level, or null for none, to whichever document is current when this
        /// runs. It then re-snaps the camera, rebuilds the object palette and marks every section's
        /// slime grid wholly dirty so they are recomputed against the new level.
        /// </summary>
        public void OnLevelLoaded(LevelCache.LevelInfo levelInfo)
        {
            if (currentDocument != null)
            {
                currentDocument.Dirty = true;
                currentDocument.SetLevelInfo(levelInfo);
                SnapCameraToSection(currentDocument.CurrentSection);

                // Reload the object palette
                objectPaletteLogic.Initialize();

                foreach (var section in currentDocument.sections)
                {
                    section.slimeGrid.SetWholeGridDirty();
                }
            }
        }

        private void OnClickDebugButton()
        {
        }

        /// <summary>
        /// Does nothing for a clean document that already has a path. A document that has never
        /// been saved always opens the Save As path, even when it is clean.
        /// </summary>
        private void OnClickSave()
        {
            if (currentDocument != null && (currentDocument.Dirty || currentDocument.filePath == null))
            {
                SaveDocument(currentDocument, false);
            }
        }

        private void OnClickSaveAs()
        {
            if (currentDocument != null)
            {
                SaveDocumentAs(currentDocument, false);
            }
        }

        /// <summary>
        /// Each prompt button destroys the prompt GameObject before running its callback, so a
        /// callback can spawn a new prompt without the old one still on screen.
        /// </summary>
        private void SpawnMessageBox(string title, string message, UnityAction onClickOK)
        {
            GameObject go = Instantiate(multiChoicePromptCanvasPrefab) as GameObject;
            MultiChoicePromptCanvasLogic logic = go.GetComponent<MultiChoicePromptCanvasLogic>();
            logic.Initialize(title, message,
                new MultiChoicePromptCanvasLogic.ButtonInfo[]
                {
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "OK",
                        onClickCallback = () =>
                        {
                            Destroy(go);
                            if (onClickOK != null)
                            {
                                onClickOK();
                            }
                        }
                    },
                });
        }

        private void SpawnYesNoBox(string title, string message, UnityAction onClickYes, UnityAction onClickNo)
        {
            GameObject go = Instantiate(multiChoicePromptCanvasPrefab) as GameObject;
            MultiChoicePromptCanvasLogic logic = go.GetComponent<MultiChoicePromptCanvasLogic>();
            logic.Initialize(title, message,
                new MultiChoicePromptCanvasLogic.ButtonInfo[]
                {
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "Yes",
                        onClickCallback = () =>
                        {
                            Destroy(go);

                            if (onClickYes != null)
                            {
                                onClickYes();
                            }
                        }
                    },
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "No",
                        onClickCallback =  () =>
                        {
                            Destroy(go);

                            if (onClickNo != null)
                            {
                                onClickNo();
                            }
                        }
                    }
                });
        }

        private void SpawnYesNoCancelBox(string title, string message, UnityAction onClickYesCallback, UnityAction onClickNoCallback, UnityAction onClickCancelCallback)
        {
            GameObject go = Instantiate(multiChoicePromptCanvasPrefab) as GameObject;
            MultiChoicePromptCanvasLogic logic = go.GetComponent<MultiChoicePromptCanvasLogic>();
            logic.Initialize(title, message,
                new MultiChoicePromptCanvasLogic.ButtonInfo[]
                {
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "Yes",
                        onClickCallback = () =>
                        {
                            Destroy(go);
                            // Unlike the Cancel button, the Yes and No callbacks are called
                            // without a null check, so callers pass non-null actions for both.
                            onClickYesCallback();
                        }
                    },
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "No",
                        onClickCallback = () =>
                        {
                            Destroy(go);
                            onClickNoCallback();
                        }
                    },
                    new MultiChoicePromptCanvasLogic.ButtonInfo() { label = "Cancel",
                        onClickCallback = () =>
                        {
                            Destroy(go);
                            if (onClickCancelCallback != null)
                            {
                                onClickCancelCallback();
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Write-only. True shows the "no file opened" text and hides the section, tool, layer,
        /// object and history panels; false does the reverse.
        /// </summary>
        private bool NoFileOpened
        {
            set
            {
                noFileOpenedText.SetActive(value);
                sectionListLogic.gameObject.SetActive(!value);
                toolPaletteLogic.gameObject.SetActive(!value);
                layerListLogic.gameObject.SetActive(!value);
                objectPaletteLogic.gameObject.SetActive(!value);
                historyDialogLogic.gameObject.SetActive(!value);
            }
        }

        private void OnClickNewSection()
        {
            if (currentDocument != null)
            {
                // The undo state is given the current section count, which is the index the new
                // section gets when appended.
                Undo.UndoState state = new Undo.AddSection(currentDocument.undoQueue, currentDocument.sections.Count).SetFriendlyName("Add New Section");
                currentDocument.undoQueue.PushUndoState(state);

                CreateSection();
            }
        }

        // Create a new section.
        public void CreateSection(int idx = -1, SelectionBuffer buffer = null, Game.SectionPrefs sectionPrefs = null)
        {
            SectionViewLogic sectionViewObject = null;
            if (buffer == null)
            {
                sectionViewObject = currentDocument.CreateNewSection(idx);
            }
            else
            {
                sectionViewObject = currentDocument.CreateSectionFromBuffer(idx, buffer);
            }

            if (sectionPrefs != null)
            {
                sectionViewObject.sectionPrefs = sectionPrefs.MakeClone<Game.SectionPrefs>();
            }

            if (idx == -1)
            {
                idx = currentDocument.sections.Count - 1;
            }

            // The new list entry is appended, then names are rewritten from idx onward, so an
            // insertion in the middle renumbers every later entry.
            sectionListLogic.AddSection(sectionListLogic.sectionEntryPrefix + (idx + 1));

            sectionListLogic.UpdateSectionNames(idx);
            sectionListLogic.SelectSection(idx, false);
        }

        private void OnClickDeleteSection()
        {
            if (currentDocument != null)
            {
                // Only Yes deletes. The undo state captures the section before DeleteSection
                // removes it.
                SpawnYesNoBox("Delete?", "Are you sure you want to delete this section?", () =>
                {
                    Undo.UndoState state = new Undo.DeleteSection(currentDocument.undoQueue, currentDocument.CurrentSection).SetFriendlyName("Delete Section");
                    currentDocument.undoQueue.PushUndoState(state);

                    DeleteSection(currentDocument.currentSectionIdx);
                }, null);
            }
        }

        private void OnClickSectionProperties()
        {
            if (currentDocument != null && currentDocument.CurrentSection != null)
            {
                sectionPrefsDialogBoxLogic.gameObject.SetActive(true);
                sectionPrefsDialogBoxLogic.Initialize(this, currentDocument.currentSectionIdx, currentDocument.CurrentSection.sectionPrefs);
            }
        }

        /// <summary>
        /// Ignores an out-of-range idx. When the selected section is deleted, the selection is
        /// first cleared and then moved to the previous section, or to the same index when it was
        /// the first one. Example: deleting section 0 of [0, 1, 2] selects index 0, which is the
        /// old section 1. Deleting the only section leaves nothing selected.
        /// </summary>
        public void DeleteSection(int idx)
        {
            if (currentDocument != null && idx < currentDocument.sections.Count && idx >= 0)
            {
                bool deletingSelectedSection = false;
                int newSection = -1;
                if (currentDocument.currentSectionIdx == idx)
                {
                    deletingSelectedSection = true;
                    // Deselecting before removal lets the section list hide the layers of the
                    // section while it still exists.
                    sectionListLogic.SelectSection(-1, false);
                    if (currentDocument.sections.Count > 1)
                    {
                        newSection = (idx > 0) ? idx - 1 : idx;
                    }
                }

                // The list entry is removed and the remaining names renumbered before the
                // document's section is removed.
                sectionListLogic.listBoxLogic.RemoveAt(idx);
                sectionListLogic.UpdateSectionNames(idx);

                currentDocument.RemoveSection(idx);

                if (deletingSelectedSection)
                {
                    sectionListLogic.SelectSection(newSection, false);
                }
            }
        }

        // This function is called when the game window's "X" is pressed.
        void OnApplicationQuit()
        {
            // Lets the quit proceed once QuitApplication has set the flag; every other quit is
            // cancelled and goes through the unsaved-changes check.
            if (quitRequested)
            {
                return;
            }

            // Closing a document should also allow us to check for unsaved changes.
            Application.CancelQuit();
            
            OnClickQuit();
        }

        /// <summary>
        /// Ignored while Locked. With no dirty documents it quits at once. Otherwise Yes saves all
        /// and quits, No quits without saving, and Cancel (null) leaves the app running.
        /// </summary>
        private void OnClickQuit()
        {
            if (!Locked)
            {
                List<Document> dirtyDocs = documents.Where(t => t.Dirty).ToList();
                if (dirtyDocs.Count == 0)
                {
                    QuitApplication();
                }
                else
                {
                    SpawnYesNoCancelBox("Save before closing?", "Save all documents before closing?",
                        SaveAllAndQuit,
                        () =>
                        {
                            QuitApplication();
                        },
                        null);
                }
            }
        }

        private void QuitApplication()
        {
            quitRequested = true;
            Application.Quit();
        }

        /// <summary>
        /// First saves each dirty document whose file still exists, then asks for a path for each
        /// one still dirty. Only when none are left does it quit.
        /// </summary>
        private void SaveAllAndQuit()
        {
            // Save documents that already have file paths.
            List<Document> docWithPathsToSave = documents.Where(t => t.Dirty).ToList();
            foreach (Document doc in docWithPathsToSave)
            {
                if (doc.filePath != null && File.Exists(doc.filePath))
                {
                    WriteToFile(doc.filePath, doc.GetSaveString());
                    doc.Dirty = false;
                }
            }

            // Handle prompt saving for documents that need to be named.
            List<Document> docsNeedPromptSave = documents.Where(t => t.Dirty).ToList();
            if (docsNeedPromptSave.Count == 0)
            {
                QuitApplication();
            }
            else
            {
                // The list is reversed, so the name prompts run from the last document in tab
                // order back to the first.
                docsNeedPromptSave.Reverse();
                SpawnNextFileDialog(docsNeedPromptSave, 0);
            }
        }

        /// <summary>
        /// Makes each document current so the user can see which one the dialog is for. Confirming
        /// saves it and recurses to the next index, and after the last one the app quits. Example:
        /// with two documents the dialogs run for idx 0 and 1, then QuitApplication. Cancelling any
        /// dialog stops the chain and the app stays open, keeping the saves already made.
        /// </summary>
        private void SpawnNextFileDialog(List<Document> docs, int idx)
        {
            Document thisDoc = docs[idx];
            SwitchToDocument(thisDoc);

            string initialFilename = thisDoc.fileName;
            if (!initialFilename.EndsWith(levelExtension))
            {
                initialFilename += levelExtension;
            }
            SpawnFileDialog("Save \"" + Path.GetFileNameWithoutExtension(initialFilename) + "\" As...",
             GetLastOpenedFileDirectory(),
             initialFilename,
             "*.txt",
             (path) =>
             {
                 ConfirmSaveAs(thisDoc, path);

                // Spawn next file dialog
                idx++;
                 if (idx < docs.Count)
                 {
                     SpawnNextFileDialog(docs, idx);
                 }
                else
                {
                    QuitApplication();
                }
             },
             () =>
                {
                    // Don't do anything
                    return;
                },
             FileDialogLogic.FileDialogMode.Save, true);
        }

        /// <summary>
        /// Besides making the main canvas non-interactive, true suspends tool updates, keyboard
        /// shortcuts and OnClickQuit. The setter does nothing when the value is unchanged.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }
            set
            {
                if (locked != value)
                {
                    locked = value;
                    mainCanvasGroup.interactable = !value;
                }
            }
        }

        public Document CurrentDocument
        {
            get { return currentDocument; }
        }

        /// <summary>
        /// Calls OnDisable on the tool the palette currently reports as selected, if any, then
        /// OnEnable on the icon passed in.
        /// </summary>
        void OnToolChange(ToolPaletteLogic.ToolPaletteIcon icon)
        {
            if (toolPaletteLogic.SelectedIcon != null)
            {
                toolPaletteLogic.SelectedIcon.tool.OnDisable();
            }

            icon.tool.OnEnable();
        }

        void OnSelectLayer(int idx)
        {
        }

        /// <summary>
        /// Compares against the layer list's selected entry, so callers can ask about a layer
        /// without reaching into the list box.
        /// </summary>
        public bool IsLayerSelected(int idx)
        {
            return idx == layerListLogic.listBoxLogic.SelectedEntryIndex;
        }

        /// <summary>
        /// Toggles the layer on the section, then reads the result back from the section to choose
        /// the button sprite, so the sprite follows the section's state.
        /// </summary>
        void OnLayerVisibilityToggle(int idx)
        {
            if (currentDocument != null && currentDocument.CurrentSection != null)
            {
                currentDocument.CurrentSection.OnLayerVisibilityToggle(idx);
                layerListLogic.UpdateLayerVisibilityButtonSprite(idx, currentDocument.CurrentSection.IsLayerVisible(idx));
            }
        }

        private void OnClickDebugOpenButton()
        {
            if (CurrentDocument != null)
            {
                RunLevel();
            }
        }

        private void RunLevel()
        {
            if (CurrentDocument != null)
            {
                // Launching requires every changed document to be saved and the launched one to
                // have a file, because only file paths are handed over. Start reopens those paths on return, and RequestOpenDocument skips
                // any that no longer exist.
                List<Document> dirtyDocs = documents.Where(t => t.Dirty || (t == CurrentDocument && t.filePath == null)).ToList();
                // Also counts the current document when it has never been saved, even if it is
                // clean, since it would have no path to launch.
                if (dirtyDocs.Count == 0)
                {
                    App.StaticGameData.goBackToLevelDesigner = true;
                    if (documents.Count > 0)
                    {
                        // Stores every open document's path in tab order, so Start can restore the
                        // same set of tabs on return.
                        App.StaticGameData.levelDesignerFileList = new List<string>(documents.Count);
                        foreach (var d in documents)
                        {
                            App.StaticGameData.levelDesignerFileList.Add(d.filePath);
                        }
                    }
                    else
                    {
                        App.StaticGameData.levelDesignerFileList = null;
                    }

                    App.StaticGameData.LaunchLevelWithLoaderNew(CurrentDocument.filePath, null, -1);
                }
                else
                {
                    ErrorPopup.PopupMessage("Cannot launch game if open documents have unsaved changes");
                }
            }
        }

        /// <summary>
        /// Fills in the current section's slime grid and marks the document dirty. No undo state is
        /// pushed for this step.
        /// </summary>
        private void OnClickAutocomplete()
        {
            if (CurrentDocument != null && CurrentDocument.CurrentSection != null)
            {
                CurrentDocument.CurrentSection.AutocompleteSlimeGrid();
                CurrentDocument.Dirty = true;
            }
        }

        /// <summary>
        /// Stores a clone, so later edits to the dialog's object do not change the section until
        /// this method is called again.
        /// </summary>
        public void UpdateCurrentSectionPrefs(Game.SectionPrefs sectionPrefs)
        {
            if (currentDocument != null && currentDocument.CurrentSection != null)
            {
                currentDocument.CurrentSection.sectionPrefs = sectionPrefs.MakeClone<Game.SectionPrefs>();
                currentDocument.Dirty = true;
            }
        }

        /// <summary>
        /// Requires a current section, because the dialog is also given the current section index
        /// along with the document's level prefs.
        /// </summary>
        private void OnClickSettingsButton()
        {
            if (currentDocument != null && currentDocument.CurrentSection != null)
            {
                levelPrefsDialogBoxLogic.gameObject.SetActive(true);
                levelPrefsDialogBoxLogic.Initialize(this, currentDocument.currentSectionIdx, CurrentDocument.levelPrefs);
            }
        }

        /// <summary>
        /// Stores a clone of the dialog's prefs and marks the document dirty. No undo state is
        /// pushed.
        /// </summary>
        public void UpdateCurrentLevelPrefs(Game.GlobalPerLevelPrefs levelPrefs)
        {
            if (currentDocument != null)
            {
                currentDocument.levelPrefs = levelPrefs.MakeClone<Game.GlobalPerLevelPrefs>();
                currentDocument.Dirty = true;
            }
        }
    }
}
