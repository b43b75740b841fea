/*
 * Builds a row of tool buttons and tracks which tool is selected. Initialize must run before
 * AddIcon, because each new tool is created by reflection with the stored root logic as its only
 * constructor argument. Each button click looks up its icon by name and assigns SelectedIcon. The
 * setter notifies the change callback, then recolours the old and new buttons, and the first icon
 * added becomes selected automatically.
 */
using Game;
using LevelDesigner.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LevelDesigner
{
    public class ToolPaletteLogic : MonoBehaviour
    {
        /// <summary>
        /// Pairs a tool instance with its display name, sprite and spawned button.
        /// </summary>
        public class ToolPaletteIcon
        {
            public string name;
            public Sprite icon;
            public Tool tool;
            /// <summary>
            /// Set by AddIcon after the button prefab is spawned; UpdateIconColors reads it.
            /// </summary>
            public GameObject gameObject;

            public ToolPaletteIcon(string name, Sprite icon, Tool tool)
            {
                this.name = name;
                this.icon = icon;
                this.tool = tool;
            }
        }

        public Color bgColor = Color.white;
        public Color fgColor = Color.black;

        public GameObject contentPane;
        public UnityEngine.Object toolPaletteButtonPrefab;

        private List<ToolPaletteIcon> icons = new List<ToolPaletteIcon>();
        /// <summary>
        /// Name lookup used by clicks and SelectIcon. Names must be unique, since Dictionary.Add
        /// throws on a repeated key.
        /// </summary>
        private Dictionary<string, ToolPaletteIcon> iconDict = new Dictionary<string, ToolPaletteIcon>();
        private ToolPaletteIcon selectedIcon;
        private LevelDesignerRootLogic levelDesignerRootLogic;
        private UnityAction<ToolPaletteIcon> onToolChange;

        public void Initialize(LevelDesignerRootLogic levelDesignerRootLogic, UnityAction<ToolPaletteIcon> onToolChange)
        {
            this.levelDesignerRootLogic = levelDesignerRootLogic;
            this.onToolChange = onToolChange;
        }

        public void AddIcon<T>(string iconName, Sprite iconSprite) where T : Tool
        {
            // T needs a public constructor taking a LevelDesignerRootLogic; Activator throws
            // otherwise.
            ToolPaletteIcon icon = new ToolPaletteIcon(iconName, iconSprite, (T)Activator.CreateInstance(typeof(T), new object[] { levelDesignerRootLogic }));
            icons.Add(icon);
            iconDict.Add(icon.name, icon);

            GameObject buttonGO = contentPane.AddPrefabAsChild(toolPaletteButtonPrefab);
            icon.gameObject = buttonGO;
            Button button = buttonGO.GetComponent<Button>();
            button.onClick.AddListener(GetOnClickButtonCallback(icon.name));
            // The prefab's first child is expected to hold the icon Image, and UpdateIconColors
            // relies on the same layout.
            Image icImage = buttonGO.transform.GetChild(0).GetComponent<Image>();
            icImage.sprite = iconSprite;

            // The first icon becomes selected, which also fires onToolChange if one is set.
            if (SelectedIcon == null)
            {
                SelectedIcon = icon;
            }
        }

        UnityAction GetOnClickButtonCallback(string name)
        {
            // Captures the name rather than the icon, so the lookup happens at click time.
            return () =>
            {
                if (iconDict.TryGetValue(name, out ToolPaletteIcon icon))
                {
                    SelectedIcon = icon;
                }
            };
        }

        public ToolPaletteIcon SelectedIcon
        {
            get
            {
                return selectedIcon;
            }
            // The callback runs before selectedIcon changes, so during it the getter still returns
            // the old icon. Assigning the current icon again does nothing, while assigning null
            // deselects and passes null to the callback.
            set
            {
                ToolPaletteIcon newIcon = value;
                if (newIcon != selectedIcon)
                {
                    if (onToolChange != null)
                    {
                        onToolChange(newIcon);
                    }
                    if (selectedIcon != null)
                    {
                        UpdateIconColors(selectedIcon, false);
                    }
                    selectedIcon = newIcon;
                    if (selectedIcon != null)
                    {
                        UpdateIconColors(selectedIcon, true);
                    }
                }
            }
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnClickButton()
        {

        }

        void UpdateIconColors(ToolPaletteIcon icon, bool pushed)
        {
            // Swaps the colours: a pushed button gets an fgColor background with a bgColor icon,
            // and the reverse when released.
            icon.gameObject.GetComponent<Image>().color = pushed ? fgColor : bgColor;
            icon.gameObject.transform.GetChild(0).GetComponent<Image>().color = pushed ? bgColor : fgColor;
        }

        public void SelectIcon(string iconName)
        {
            // Unknown names are ignored and the selection stays as it was.
            if (iconDict.TryGetValue(iconName, out ToolPaletteIcon icon))
            {
                SelectedIcon = icon;
            }
        }
    }
}
