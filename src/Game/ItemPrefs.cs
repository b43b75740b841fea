/*
 * Stores per-item tuning values as flat public fields named item_property and turns one item's set
 * into an ItemProperties object. GetPropertiesForItem calls ParseValue six times. Each call copies
 * one field, found by reflection on the prefs instance, into the same-named ItemProperties field.
 * So every item name passed must have all six fields with those suffixes.
 */
using System.Reflection;
using App;
using Util;

namespace Game
{
    public class ItemPrefs : SerializablePrefs
    {
        /// <summary>
        /// The FloodStar fields have no initializers, so they start as None, 0 and false, unlike
        /// the bomb entries. FloodStar_RandomDropWeight further down is the only one of them set to
        /// 1.
        /// </summary>
        public ItemBehavior FloodStar_OnClear;
        public ItemBehavior FloodStar_OnTrainClear;
        public ItemBehavior FloodStar_OnClearProximity;
        public int FloodStar_Uses;
        public bool FloodStar_Gravity;
        public ItemBehavior Bomb_OnClear = ItemBehavior.Trigger;
        public ItemBehavior Bomb_OnTrainClear = ItemBehavior.Trigger;
        public ItemBehavior Bomb_OnClearProximity = ItemBehavior.Activate;
        public int Bomb_Uses = 1;
        public bool Bomb_Gravity = true;
        public int Bomb_RandomDropWeight = 1;
        public ItemBehavior VBomb_OnClear = ItemBehavior.Trigger;
        public ItemBehavior VBomb_OnTrainClear = ItemBehavior.Trigger;
        public ItemBehavior VBomb_OnClearProximity = ItemBehavior.Activate;
        public int VBomb_Uses = 1;
        public bool VBomb_Gravity = true;
        public int VBomb_RandomDropWeight = 1;
        public ItemBehavior HBomb_OnClear = ItemBehavior.Trigger;
        public ItemBehavior HBomb_OnTrainClear = ItemBehavior.Trigger;
        public ItemBehavior HBomb_OnClearProximity = ItemBehavior.Activate;
        public int HBomb_Uses = 1;
        public bool HBomb_Gravity = true;
        public int HBomb_RandomDropWeight = 1;
        public int FloodStar_RandomDropWeight = 1;

        public enum ItemBehavior
        {
            None,
            Activate,
            Trigger
        }

        //Convieniece method to allow us to use string arguments and format our access in a way that is very readable in en file like this, but then convert it to an enum that is even more formantted down the road.
        public ItemProperties GetPropertiesForItem(string name)
        {
            // Each ParseValue call overwrites one default, so all six ItemProperties defaults get
            // replaced. For example, passing Bomb copies Bomb_OnClear through
            // Bomb_RandomDropWeight.
            ItemProperties properties = new ItemProperties();

            properties.ParseValue(this, name, "OnClear");
            properties.ParseValue(this, name, "OnTrainClear");
            properties.ParseValue(this, name, "OnClearProximity");
            properties.ParseValue(this, name, "Uses");
            properties.ParseValue(this, name, "Gravity");
            properties.ParseValue(this, name, "RandomDropWeight");

            return properties;
        }

        public class ItemProperties
        {
            public ItemPrefs.ItemBehavior OnClear = ItemPrefs.ItemBehavior.Trigger; // Better default for bombs
            public ItemPrefs.ItemBehavior OnTrainClear = ItemPrefs.ItemBehavior.Trigger; // Better default for bombs
            public ItemPrefs.ItemBehavior OnClearProximity = ItemPrefs.ItemBehavior.Activate;
            public int Uses = 1;
            public bool Gravity = true; // Better default for bombs
            public int RandomDropWeight = 1;

            public void ParseValue(ItemPrefs prefs, string itemName, string fieldName)
            {
                // GetField returns null for a missing name, so an item lacking any of the six
                // fields makes GetValue or SetValue throw. The value travels as object, so the
                // prefs field type must match the ItemProperties field type.
                FieldInfo prefsField = this.GetType().GetField(fieldName);
                object value = prefs.GetType().GetField(itemName + "_" + fieldName).GetValue(prefs);
                prefsField.SetValue(this, value);
            }
        }

    }
}
