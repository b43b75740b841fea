/*
 * Drives the street's vending machine from the shop icon through one purchase and one refusal,
 * using prefabs built here with the fields the machine and its confirmation dialog read. The shop
 * config holds one product, VM_Gems_5, stocked twice in slot 0, and the player starts with 600
 * coins. The first buy takes coins to 100, gems to 5 and the slot stock from 2 to 1, and the
 * package then drops and waits for a tap. A second buy with only 100 coins leaves all three values
 * unchanged and opens the currency shop on soft currency instead.
 */
using System.Collections.Generic;
using App;
using App.Purchases;
using App.UI;
using Game.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The street's vending machine: a slot bought through the machine, and the same slot
    /// refused once the coins run short.
    /// </summary>
    public class StreetVendingMachineTests
    {
        /// <summary>
        /// The machine prefab: one slot with its rotor, the drop line below them, the purchase
        /// rays and the hidden tap zone; its clips report the show-up and hide finished.
        /// </summary>
        static GameObject Machine()
        {
            // The asset carries an Animator, the clip-end hook and the controller; the
            // controller's slot, rotor and purchase-ray objects then get named parts before any
            // scene instantiates it.
            GameObject machine = StreetRig.Asset("VendingMachine", typeof(Animator), typeof(ClipEndEvents), typeof(VendingMachineController));
            VendingMachineController vm = machine.GetComponent<VendingMachineController>();
            StreetRig.Part(vm.slotTransformRoot.gameObject, "Slot0");
            StreetRig.Part(vm.rotorRoot.gameObject, "Rotor0");
            StreetRig.Part(vm.purchaseRaysTransform.gameObject, "Particles");
            vm.bottomTransform.localPosition = new Vector3(0, -10, 0);
            // The tap zone starts hidden; the test later reads its activeSelf to tell when a
            // dropped package is waiting and when the tap has cleared it.
            vm.purchasedItemTapZone.SetActive(false);
            ClipEndEvents clips = machine.GetComponent<ClipEndEvents>();
            // The two arrays are set in matching order, ShowUp with OnShowUpFinished and Hide with
            // OnHideFinished.
            clips.states = new[] { "ShowUp", "Hide" };
            clips.methods = new[] { "OnShowUpFinished", "OnHideFinished" };
            return machine;
        }

        /// <summary>
        /// The purchase confirmation: its two layouts and price icons, and the inventory widget
        /// with its four items laid out in portrait and landscape.
        /// </summary>
        static GameObject Confirm()
        {
            GameObject confirm = StreetRig.Asset("VMBuyConfirm", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster));
            StreetRig.Deep(confirm, 1, typeof(VMShopConfirmLogic));
            VMShopConfirmLogic logic = confirm.GetComponent<VMShopConfirmLogic>();
            StreetRig.Dim(logic);
            // The two layouts and the two price icons are named children of the dialog, so the
            // confirmation logic has one object of each kind to switch between.
            logic.layouts = new[] { StreetRig.Part(confirm, "Buy"), StreetRig.Part(confirm, "Lock") };
            logic.buyButtonIcons = new[] { StreetRig.Part(confirm, "Coins"), StreetRig.Part(confirm, "Gems") };
            VMPlayerInventoryWidget widget = logic.inventoryWidget;
            widget.portraitLayout = new VMPlayerInventoryWidget.InventoryLayoutEntry { layoutRoot = StreetRig.Part(widget.gameObject, "Portrait"), itemSlots = new List<GameObject>() };
            widget.landscapeLayout = new VMPlayerInventoryWidget.InventoryLayoutEntry { layoutRoot = StreetRig.Part(widget.gameObject, "Landscape"), itemSlots = new List<GameObject>() };
            // Four items, each with a portrait slot, a landscape slot, an item object with a
            // CanvasGroup and a text label; all four lists grow in step, so index i names the same
            // item in each.
            for (int i = 0; i < 4; i++)
            {
                widget.portraitLayout.itemSlots.Add(StreetRig.Part(widget.portraitLayout.layoutRoot, "Slot" + i));
                widget.landscapeLayout.itemSlots.Add(StreetRig.Part(widget.landscapeLayout.layoutRoot, "Slot" + i));
                widget.itemGOs.Add(StreetRig.Part(widget.gameObject, "Item" + i, typeof(CanvasGroup)));
                widget.itemLabels.Add(StreetRig.Part(widget.gameObject, "Label" + i, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            }
            return confirm;
        }

        [Fact]
        public void ASlotIsBoughtThroughTheMachineAndRefusedWhenTheCoinsRunShort()
        {
            // Clears the shared static game state and gives this test its own empty save folder,
            // so coin counts from other tests cannot carry over.
            TestWorld.Fresh();
            // Collects errors logged while the world boots and runs; the test ends by requiring
            // the list to be empty.
            List<string> errors = BootWorld.Errors();
            GameObject package = StreetRig.Asset("GemsPackage", typeof(MeshRenderer), typeof(BoxCollider));
            package.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            VMShopConfig config = new GameObject("VMShopConfig").AddComponent<VMShopConfig>();
            // Product and slot share the ID VM_Gems_5; the slot's amount of 2 is the stock the
            // assertions count down.
            config.shopItemConfigs = new List<VMShopItem> { new VMShopItem { uniqueProductID = "VM_Gems_5", packagePrefab = package, amountToPrespawn = 3 } };
            config.shopSlotConfigs = new List<VMShopSlot> { new VMShopSlot { uniqueProductID = "VM_Gems_5", amount = 2 } };
            config.stuckItemConfigs = new List<VMShopSlot>();
            GameObject panel = StreetRig.Asset("VendingMachineCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(GraphicRaycaster), typeof(VMShopPanelLogic));
            StreetRig.Dim(panel.GetComponent<VMShopPanelLogic>());
            // Starts the street with the UI prefabs looked up by key, including the currency shop
            // that the refused purchase opens.
            StreetRig.StreetScene(1, new Dictionary<UIPrefabKey, GameObject>
            {
                { UIPrefabKey.VendingMachineCanvas, panel }, { UIPrefabKey.VendingMachineObject, Machine() }, { UIPrefabKey.VMBuyConfirmCanvas, Confirm() },
                { UIPrefabKey.CoinsGemsOverlay, StreetRig.Asset("CoinsGemsOverlay", typeof(RectTransform), typeof(Canvas), typeof(BaseDialogLogic)) }, { UIPrefabKey.CurrencyShop, LevelRig.CurrencyShop() },
            });
            // 600 coins cover exactly one purchase here: the first buy leaves 100, which the
            // second buy cannot pay.
            StaticGameData.CurrentProgressData.SetSCAmount(600);

            // The street's shop button opens the machine; a tap on the slot, then on the price.
            Object.FindObjectOfType<LevelSelectCanvasLogic>().OnVMShopIconPressed();
            // Gives the machine time to spawn before a slot is chosen.
            PlayerLoop.RunFor(1);
            VendingMachineController vm = Object.FindObjectOfType<VendingMachineController>();
            vm.OnItemSelected(0);
            PlayerLoop.RunFor(1);
            Object.FindObjectOfType<VMShopConfirmLogic>().OnBuyPressed();
            // Traced: coins 600 to 100, gems to 5, slot stock 2 to 1, checked as one tuple so a
            // mismatch shows all three values.
            Assert.Equal((100, 5, 1), (StaticGameData.CurrentProgressData.GetSCAmount(), StaticGameData.CurrentProgressData.GetHCAmount(), config.shopSlotConfigs[0].amount));

            // The package drops and is shown until tapped.
            PlayerLoop.RunFor(3);
            // After the RunFor(3) wait the package has dropped and the tap zone is shown.
            Assert.True(vm.purchasedItemTapZone.activeSelf);
            vm.OnPurchasedItemTap();
            PlayerLoop.RunFor(1);
            // The tap hides the zone again before the second purchase starts.
            Assert.False(vm.purchasedItemTapZone.activeSelf);

            // Same slot, now with 100 coins against the 500 the first buy took.
            vm.OnItemSelected(0);
            PlayerLoop.RunFor(1);
            Object.FindObjectOfType<VMShopConfirmLogic>().OnBuyPressed();
            PlayerLoop.RunFor(1);
            // The refused buy changes nothing: the tuple matches the values after the first buy.
            Assert.Equal((100, 5, 1), (StaticGameData.CurrentProgressData.GetSCAmount(), StaticGameData.CurrentProgressData.GetHCAmount(), config.shopSlotConfigs[0].amount));
            // Instead the currency shop is open on soft currency, the currency that ran short.
            Assert.Equal(CurrencyShopType.SoftCurrency, Object.FindObjectOfType<CurrencyShopCanvasLogic>().Model.currencyShopType);
            Assert.Empty(errors);
        }
    }
}
