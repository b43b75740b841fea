/*
 * Declares the two currencies a price label can show: Coins and Gems.
 */
using App;
using UnityEngine;
using App.UI;

namespace Decorator.UI {
	public enum PriceLabelCurrencyType {
		Coins,
		Gems
	}
}
