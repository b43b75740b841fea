/*
 * Builds the level designer's object palette: a row of tab buttons, each owning a group of
 * placeable entries shown as buttons in one shared grid. Initialize clears both containers,
 * creates sections with AddSection and fills them through PaletteSection.AddObject, which records
 * the entry and calls back SpawnPaletteObject to create its button. Switching tabs hides the
 * previous section's buttons and shows the new section's. The first section and each section's
 * first entry are selected automatically, and GetCurrentPlaceable reads the selected entry of the
 * selected tab.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Tiles;
using UnityEngine;
using UnityEngine.UI;

namespace LevelDesigner
{
    public class ObjectPaletteLogic : MonoBehaviour
    {
        /// <summary>
        /// Pairs a Placeable with the grid button that shows it. The setters expect the button
        /// prefab to have an Image as child 0 and a Text as child 1. They work only after
        /// SpawnPaletteObject has assigned button, so they must be chained after AddObject returns.
        /// </summary>
        public class PaletteObject
        {
            public PaletteSection paletteSection;
            public Placeable placeable;
            public Button button;

            public PaletteObject(PaletteSection paletteSection, Placeable placeable)
            {
                this.paletteSection = paletteSection;
                this.placeable = placeable;
            }

            /// <summary>
            /// A null caption hides the label object. Any non-null string, even an empty one, sets
            /// the text and activates the label.
            /// </summary>
            public PaletteObject SetCaption(string caption)
            {
                var text = button.transform.GetChild(1).GetComponent<Text>();
                if (caption != null)
                {
                    text.text = caption;
                    text.gameObject.SetActive(true);
                }
                else
                {
                    text.text = string.Empty;
                    text.gameObject.SetActive(false);
                }

                return this;
            }

            public PaletteObject SetSprite(Sprite sprite)
            {
                button.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                return this;
            }

            public PaletteObject SetSprite(string spriteResourcePath)
            {
                button.transform.GetChild(0).GetComponent<Image>().sprite = ResourcesUtility.Load<Sprite>(spriteResourcePath);
                return this;
            }

            public PaletteObject SetSpriteColor(Color color)
            {
                button.transform.GetChild(0).GetComponent<Image>().color = color;
                return this;
            }
        }

        /// <summary>
        /// One tab of the palette. selectedIndex is the position of the chosen entry in objects, or
        /// -1 for none. It is kept per section, so a tab keeps its choice while other tabs are
        /// shown.
        /// </summary>
        public class PaletteSection
        {
            private ObjectPaletteLogic paletteLogic;
            public string name;
            public Button tabButton;
            public List<PaletteObject> objects = new List<PaletteObject>();
            public int selectedIndex = -1;

            public PaletteSection(ObjectPaletteLogic paletteLogic, string name)
            {
                this.paletteLogic = paletteLogic;
                this.name = name;
            }

            public PaletteObject AddObject(Placeable placeable)
            {
                // The entry must be appended before spawning. SpawnPaletteObject takes the
                // button's click index from objects.Count - 1 and auto-selects the entry when the
                // count is 1.
                var paletteObject = new PaletteObject(this, placeable);
                objects.Add(paletteObject);
                paletteLogic.SpawnPaletteObject(paletteObject);
                return paletteObject;
            }

            public PaletteObject AddObject(Placeable.Type type, int index)
            {
                return AddObject(new Placeable(type, index));
            }
        }

        public GameObject paletteTabsContainer;
        public GameObject paletteGrid;

        public UnityEngine.Object tileButtonPrefab;
        public UnityEngine.Object paletteTabPrefab;
        public Color activeTabColor;
        public Color inactiveTabColor;
        public Color activeButtonColor;
        public Color inactiveButtonColor;

        /// <summary>
        /// Sections are kept in tab order, and selectedTabIndex indexes into this list. A value of
        /// -1 means no tab is chosen yet.
        /// </summary>
        private List<PaletteSection> sections = new List<PaletteSection>();
        private int selectedTabIndex = -1;

        public UnityEngine.Object sectionViewPrefab;

        public void Initialize()
        {
            // sectionViewPrefab must be a GameObject carrying SectionViewLogic, whose sprite
            // fields supply most of the icons below.
            var sectionViewLogic = (sectionViewPrefab as GameObject).GetComponent<SectionViewLogic>();

            // Unity's Destroy takes effect at the end of the frame, so childCount stays constant
            // while this loop walks the children by index.
            for (int i = 0; i < paletteGrid.transform.childCount; i++)
            {
                Destroy(paletteGrid.transform.GetChild(i).gameObject);
            }

            for (int i = 0; i < paletteTabsContainer.transform.childCount; i++)
            {
                Destroy(paletteTabsContainer.transform.GetChild(i).gameObject);
            }

            // selectedTabIndex is reset here, so after a rebuild the first AddSection always
            // selects the first tab.
            selectedTabIndex = -1;
            sections.Clear();

            // Slimes section
            var slimesSection = AddSection("Slime");
            // The integer passed to AddObject becomes Placeable.index; the caption and sprite are
            // for display only.
            slimesSection.AddObject(Placeable.Type.SlimeTile, 15).SetCaption("Random Slime").SetSprite(sectionViewLogic.randomSlimeSprite);
            var framProviders = CharacterColorPresetConfig.GetCharacterColorsForActiveLevelScene();
            // colorIdx 0 becomes index 1, captioned "Slime\n1" and tinted with the first color.
            // The color list must have at least globalPerLevelColorPresetCount entries.
            for (int colorIdx = 0; colorIdx < App.StaticGameData.CharacterColorPresetCfg.globalPerLevelColorPresetCount; ++colorIdx)
            {
                slimesSection.AddObject(Placeable.Type.SlimeTile, colorIdx + 1).SetSprite(sectionViewLogic.slimeSprite).SetSpriteColor(framProviders[colorIdx])
                    .SetCaption("Slime\n" + (colorIdx + 1));
            }
            slimesSection.AddObject(Placeable.Type.SlimeTile, 23).SetCaption("Generator").SetSprite(sectionViewLogic.generatorSprite);
            slimesSection.AddObject(Placeable.Type.SlimeTile, 36).SetCaption("").SetSprite(sectionViewLogic.generatorFT10Sprite);
            slimesSection.AddObject(Placeable.Type.SlimeTile, 35).SetCaption("").SetSprite(sectionViewLogic.generatorFT25Sprite);
            slimesSection.AddObject(Placeable.Type.SlimeTile, 34).SetCaption("").SetSprite(sectionViewLogic.generatorFT40Sprite);
            slimesSection.AddObject(Placeable.Type.SlimeTile, 33).SetCaption("").SetSprite(sectionViewLogic.generatorFT50Sprite);
            slimesSection.AddObject(Placeable.Type.SlimeTile, 24).SetCaption("Passthrough").SetSprite(sectionViewLogic.passthroughSprite);
            // Blockers use indices 25 to 29, and each sprite is looked up through that block's
            // spriteNumber in blockProperties.
            for (int i = 0; i < 5; ++i)
            {
                int blockId = 25 + i;
                int spriteId = TileGridResources.blockProperties[blockId].spriteNumber;
                slimesSection.AddObject(Placeable.Type.SlimeTile, blockId).SetCaption("Blocker " + (i + 1) + "/5").SetSprite(TileGridResources.specialBlockSpritesheet[spriteId]);
            }

            // background section
            var backgroundSection = AddSection("Background");
            backgroundSection.AddObject(Placeable.Type.BackgroundTile, 1).SetSprite(sectionViewLogic.blockingSquareSprite);
            backgroundSection.AddObject(Placeable.Type.BackgroundTile, 2).SetSprite(sectionViewLogic.backgroundTileSprite);
            backgroundSection.AddObject(Placeable.Type.BackgroundTile, 7).SetSprite(sectionViewLogic.laneSquareSprite);
            backgroundSection.AddObject(Placeable.Type.BackgroundTile, 8).SetSprite(sectionViewLogic.laneCharacterSprite);

            // items section
            var itemsSection = AddSection("Items");
            itemsSection.AddObject(Placeable.Type.Item, 9).SetSprite(sectionViewLogic.itemBombSprite);
            itemsSection.AddObject(Placeable.Type.Item, 10).SetSprite(sectionViewLogic.itemHBombSprite);
            itemsSection.AddObject(Placeable.Type.Item, 11).SetSprite(sectionViewLogic.itemVBombSprite);

            // mods section
            var modsSection = AddSection("Mods");
            modsSection.AddObject(Placeable.Type.Modifier, 12).SetSprite(sectionViewLogic.itemFloodStarSprite);

            // goal items section
            var goalSection = AddSection("Goal tiles");
            // hiders
            for (int i = 0; i < 5; ++i)
            {
                // Hider ids run from HiderBlockIDBase to HiderBlockIDBase + 4, with sprites taken
                // from the special block sheet.
                int blockId = HiderBlock.HiderBlockIDBase + i;
                int spriteId = HiderBlock.GetSpriteIDForHiderID(blockId);
                goalSection.AddObject(Placeable.Type.Hider, blockId).SetCaption("Hider " + (i + 1) + "/5").SetSprite(TileGridResources.specialBlockSpritesheet[spriteId]);
            }

            // Each treasure group yields two entries, a definite one and a possible one, with ids
            // spaced by MaxShapeCountPerGroup. For group value 2 they are TreasureBlockIDBase + 2
            // * MaxShapeCountPerGroup and the same offset from PossibleTreasureBlockIDBase. The
            // possible icon is indexed by the group's integer value, so the spritesheet needs an
            // entry for each value.
            foreach (int i in Enum.GetValues(typeof(TreasureBlock.TreasureGroup)))
            {
                int blockId = TreasureBlock.TreasureBlockIDBase + i * TreasureBlock.MaxShapeCountPerGroup;
                Sprite s = TreasureBlock.GetTreasureIconSpriteForGroup((TreasureBlock.TreasureGroup)i);
                string caption = Enum.GetName(typeof(TreasureBlock.TreasureGroup), i);

                goalSection.AddObject(Placeable.Type.Treasure, blockId).SetCaption(caption).SetSprite(s);

                blockId = TreasureBlock.PossibleTreasureBlockIDBase + i * TreasureBlock.MaxShapeCountPerGroup;
                s = sectionViewLogic.possibleTreasureIconSpritesheet[i];
                caption = "Possible" + Enum.GetName(typeof(TreasureBlock.TreasureGroup), i);

                goalSection.AddObject(Placeable.Type.Treasure, blockId).SetCaption(caption).SetSprite(s);
            }

            // cages
            for (int i = 0; i < 3; ++i)
            {
                int blockId = CageBlock.CageBlockIDBase + i;
                int spriteId = CageBlock.GetSpriteIDForCageID(blockId);
                goalSection.AddObject(Placeable.Type.Cage, blockId).SetCaption("Cage " + (i + 1) + "/3").SetSprite(TileGridResources.specialBlockSpritesheet[spriteId]);
            }

            // cover section
            var coverSection = AddSection("Covers");
            // Cover and obscurity each get a single entry at their block id base.
            var blockIndex = CoverBlock.CoverBlockIDBase;
            var spriteID = CoverBlock.GetSpriteIDForCoverID(blockIndex);
            coverSection.AddObject(Placeable.Type.Cover, blockIndex).SetCaption("Cover ").SetSprite(TileGridResources.specialBlockSpritesheet[spriteID]);
            blockIndex = ObscurityBlock.ObscurityBlockIDBase;
            coverSection.AddObject(Placeable.Type.Obscurity, blockIndex).SetCaption("Obscurity ").SetSprite(sectionViewLogic.obscuritySprite);

            // mold section
            int moldBlockCount = 3;
            int spriteIDBase = 48;
            // Mold entries are appended to the goal section, with ids 30, 31 and 32 paired with
            // sprites 48, 49 and 50. The two fir tree spawner entries that follow go there too.
            for (int i = 0; i < moldBlockCount; ++i)
            {
                int blockId = 30 + i;
                int spriteId = spriteIDBase + i;
                goalSection.AddObject(Placeable.Type.SlimeTile, blockId).SetCaption("Mold " + (i + 1) + "/" + moldBlockCount).SetSprite(TileGridResources.specialBlockSpritesheet[spriteId]);
            }

            // fir tree spawn section
            goalSection.AddObject(Placeable.Type.FTSpawner, 38).SetCaption("FT spawn").SetSprite(sectionViewLogic.definiteFTSpawnSprite);
            goalSection.AddObject(Placeable.Type.FTSpawner, 39).SetCaption("Possible FT spawn").SetSprite(sectionViewLogic.possibleFTSpawnSprite);

            // barriers section
            var barrierSection = AddSection("Barriers");
            // Each barrier index maps to barrierSpritesheet at index minus one. Indices 1 and 2
            // use sheets 0 and 1, the thin series 3 to 7 uses 2 to 6, and the thick series 8 to 12
            // uses 7 to 11.
            barrierSection.AddObject(Placeable.Type.Barrier, 1).SetSprite(TileGridResources.barrierSpritesheet[0]).SetCaption("Thin");
            barrierSection.AddObject(Placeable.Type.Barrier, 2).SetSprite(TileGridResources.barrierSpritesheet[1]).SetCaption("Thick");
            for (int i = 0; i < 5; ++i)
            {
                barrierSection.AddObject(Placeable.Type.Barrier, i + 3).SetSprite(TileGridResources.barrierSpritesheet[i + 2]).SetCaption("Thin " + (i + 1) + "/5");
            }
            for (int i = 0; i < 5; ++i)
            {
                barrierSection.AddObject(Placeable.Type.Barrier, i + 8).SetSprite(TileGridResources.barrierSpritesheet[i + 7]).SetCaption("Thick " + (i + 1) + "/5");
            }

            var louverSection = AddSection("Louvers");
            var count = 1;
            // Walks louver ids from ShortAt12 up to integer value 7, using icon louverIcons[id -
            // 1]. Ids above 6 are captioned Stopper, 5 and 6 Long, and lower ones Short. The
            // Placeable index is count, numbered 1, 2, 3 by loop position rather than taken from
            // the id.
            for (var id = LouverGridEditor.LouverPlaceableId.ShortAt12; (int)id <= 7; ++id)
            {
                var icon = sectionViewLogic.louverIcons[(int)id - 1];
                var text = "Short";
                if ((int)id > 6)
                {
                    text = "Stopper";
                }
                else if ((int)id > 4)
                {
                    text = "Long";
                }

                louverSection.AddObject(Placeable.Type.Louver, count++).SetSprite(icon).SetCaption(text);
            }

            // tutorial section
            var tutoSection = AddSection("Tuto");
            int[] paths = new int[] { 1, 2, 3, 4 };
            foreach (var idx in paths)
            {
                // The type is an offset from TutorialPath1, so idx 3 yields TutorialPath3; this
                // relies on the path and focus members being consecutive in Placeable.Type. Each
                // entry's index repeats idx.
                tutoSection.AddObject((Placeable.Type)((int)Placeable.Type.TutorialPath1 + idx - 1), idx).SetCaption("Tuto path " + idx).SetSprite(sectionViewLogic.tutorialHelperSprites[idx - 1]);
            }
            foreach (var idx in paths)
            {
                tutoSection.AddObject((Placeable.Type)((int)Placeable.Type.TutorialFocus1 + idx - 1), idx).SetCaption("Tuto Focus " + idx).SetSprite(sectionViewLogic.tutorialFocusSprites[idx - 1]);
            }
        }

        /// <summary>
        /// Creates a tab from paletteTabPrefab, labels its child 0 Text and binds its click to the
        /// section's position. sections.Count is read before the Add, so it equals the new
        /// section's index. The first section added after a reset is selected at once, so later
        /// buttons of other sections spawn hidden.
        /// </summary>
        private PaletteSection AddSection(string name)
        {
            var tabGO = paletteTabsContainer.AddPrefabAsChild(paletteTabPrefab);
            tabGO.transform.GetChild(0).GetComponent<Text>().text = name;

            var section = new PaletteSection(this, name);
            section.tabButton = tabGO.GetComponent<Button>();
            section.tabButton.onClick.AddListener(GetOnClickTabCallback(sections.Count));

            sections.Add(section);

            if (sections.Count == 1)
            {
                OnClickTab(0);
            }

            return section;
        }

        /// <summary>
        /// Returning the lambda from a method fixes idx at the moment the listener is created.
        /// </summary>
        private UnityEngine.Events.UnityAction GetOnClickTabCallback(int idx)
        {
            return () =>
            {
                OnClickTab(idx);
            };
        }

        /// <summary>
        /// Clicking the already selected tab does nothing. Otherwise the old tab turns
        /// inactiveTabColor and its buttons are hidden, then the new tab turns activeTabColor and
        /// its buttons are shown. For example, moving from 0 to 2 hides section 0's entries and
        /// reveals section 2's. If the stored index lies outside the current list, the call returns
        /// without change.
        /// </summary>
        private void OnClickTab(int idx)
        {
            if (idx != selectedTabIndex)
            {
                if (sections.Count <= selectedTabIndex) return;

                // deselect current tab
                if (selectedTabIndex != -1)
                {
                    var section = sections[selectedTabIndex];
                    section.tabButton.GetComponent<Image>().color = inactiveTabColor;
                    foreach (var paletteObject in section.objects)
                    {
                        paletteObject.button.gameObject.SetActive(false);
                    }
                }

                selectedTabIndex = idx;

                // select new tab
                if (selectedTabIndex != -1)
                {
                    var section = sections[selectedTabIndex];
                    section.tabButton.GetComponent<Image>().color = activeTabColor;
                    foreach (var paletteObject in section.objects)
                    {
                        paletteObject.button.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the entry's button in the shared grid, colored inactiveButtonColor, with its
        /// click bound to objects.Count - 1, the entry's own position. The button is hidden when a
        /// different tab is selected; with no tab selected it stays visible. The label starts
        /// hidden until SetCaption shows it.
        /// </summary>
        public void SpawnPaletteObject(PaletteObject paletteObject)
        {
            var paletteSection = paletteObject.paletteSection;

            var go = paletteGrid.AddPrefabAsChild(tileButtonPrefab);
            paletteObject.button = go.GetComponent<Button>();
            paletteObject.button.GetComponent<Image>().color = inactiveButtonColor;
            paletteObject.button.onClick.AddListener(GetOnClickObjectCallback(paletteSection, paletteSection.objects.Count - 1));

            if (selectedTabIndex != -1)
            {
                if (sections[selectedTabIndex] != paletteSection)
                {
                    paletteObject.button.gameObject.SetActive(false);
                }
            }

            // initialize text as false
            go.transform.GetChild(1).gameObject.SetActive(false);

            // The first entry of each section is selected as soon as it spawns, so every non-empty
            // section starts with a choice.
            if (paletteSection.objects.Count == 1)
            {
                OnClickObject(paletteSection, 0);
            }
        }

        private UnityEngine.Events.UnityAction GetOnClickObjectCallback(PaletteSection section, int idx)
        {
            return () =>
            {
                OnClickObject(section, idx);
            };
        }

        /// <summary>
        /// Changes selection at the entry level the way OnClickTab does for tabs: the old entry is
        /// recolored inactive, idx is stored and the new entry is colored active. Only colors
        /// change; visibility stays with the tab logic.
        /// </summary>
        private void OnClickObject(PaletteSection section, int idx)
        {
            if (idx != section.selectedIndex)
            {
                // deselect selected object
                if (section.selectedIndex != -1)
                {
                    section.objects[section.selectedIndex].button.GetComponent<Image>().color = inactiveButtonColor;
                }

                section.selectedIndex = idx;

                // select new object
                if (section.selectedIndex != -1)
                {
                    section.objects[section.selectedIndex].button.GetComponent<Image>().color = activeButtonColor;
                }
            }
        }

        private Sprite GetSprite(string spriteName)
        {
            return ResourcesUtility.Load<Sprite>("Textures/Level Designer/" + spriteName);
        }

        /// <summary>
        /// Returns null when no tab or no entry is selected. After Initialize the first tab and its
        /// first entry are selected, so this yields that Placeable until another is clicked.
        /// </summary>
        public Placeable GetCurrentPlaceable()
        {
            if (selectedTabIndex != -1)
            {
                var section = sections[selectedTabIndex];
                if (section.selectedIndex != -1)
                {
                    return section.objects[section.selectedIndex].placeable;
                }
            }
            return null;
        }
    }
}
