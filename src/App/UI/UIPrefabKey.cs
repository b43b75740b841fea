using UnityEngine;
using System;

using App;

namespace App.UI {
/// <summary>
/// * PreLevel
/// * ObjectivePanelHorizontal
/// * TileObjective
/// * TreasureObjective
/// * CageObjective
/// * MoldObjective
/// * HiderObjective
/// * ScoreObjective
/// * RankingPanel
/// * RankingListEntry
/// * SmallSpacerPanel
/// * CurrencyShop
/// * IAPListEntry
/// * LevelSelectMenu
/// * EnergyMenu
/// * LoadingScreen
/// * Settings
/// * ConfirmationPrompt
/// * PauseScreen
/// * HintKey
/// * WinKey
/// * KeyFireworks
/// * BuyMoreMoves
/// * ResultScreen
/// * HUDLandscape
/// * HUDPortrait
/// * HUDFadePanel
/// * SpongePanelVertical
/// * SpongePanelHorizontal
/// * Booster1
/// * Booster2
/// * Booster3
/// * ExclamationLandscape
/// * ExclamationPortrait
/// * BigCleanSparkle
/// * MediumCleanSparkle
/// * SmallCleanSparkle
/// * CleanSparkle
/// * LevelButtonStats
/// * RewardNotification
/// * StreakStartFlag
/// * StreakEndFlag
/// * StreakPath
/// * StreakNotification
/// * LevelButtonHighlight
/// * StreakCircle
/// * RewardItem
/// * StreakLose
/// * InfoDialog
/// * FriendsGiftingDialog
/// * FacebookSign
/// * Giftbox
/// * FacebookConnect
/// * CreditsScreen
/// * ObjectivePanelVertical
/// * VendingMachineCanvas
/// * VendingMachineObject
/// * VMBuyConfirmCanvas
/// * SimpleVignette
/// * Tutorial
/// * TutorialContent
/// * TutorialVignette
/// * TutorialTapHand
/// * TutorialTapZone
/// * InfiniteHeartsTimer
/// * Padlock
/// * LevelSimpleStats
/// * RateYesNo
/// * RatePrompt
/// * CoinsGemsOverlay
/// * GiftingDialog
/// * NeighbourEntry
/// </summary>
[Serializable]
public enum UIPrefabKey {
	/// <summary>
	/// Unity stores enum fields as their integer value, so every saved key depends on this order.
	/// Add new keys only at the end, and never reorder or remove one, or saved references will
	/// point at another prefab.
	/// </summary>
	PreLevel,
	ObjectivePanelHorizontal,
	TileObjective,
	TreasureObjective,
	CageObjective,
	MoldObjective,
	HiderObjective,
	ScoreObjective,
	RankingPanel,
	RankingListEntry,	
	SmallSpacerPanel,
	CurrencyShop,
	IAPListEntry,
	LevelSelectMenu,
	EnergyMenu,
	LoadingScreen,
	Settings,
	ConfirmationPrompt,
	PauseScreen,
	HintKey,
	WinKey,
	KeyFireworks,
	BuyMoreMoves,
	ResultScreen,
	HUDLandscape,
	HUDPortrait,
	HUDFadePanel,
	SpongePanelVertical,
	SpongePanelHorizontal,
	Booster1,
	Booster2,
	Booster3,
	ExclamationLandscape,
	ExclamationPortrait,
	BigCleanSparkle,
	MediumCleanSparkle,
	SmallCleanSparkle,
	CleanSparkle,
	LevelButtonStats,
	RewardNotification,
	StreakStartFlag,
	StreakEndFlag,
	StreakPath,
	StreakNotification,
	LevelButtonHighlight,
	StreakCircle,
	RewardItem,
	StreakLose,
	InfoDialog,
	FriendsGiftingDialog,
	FacebookSign,
	Giftbox,
	FacebookConnect,
	CreditsScreen,
	/// <summary>
	/// This key sits apart from ObjectivePanelHorizontal. Moving it beside that key would change
	/// the stored value of every key after it.
	/// </summary>
	ObjectivePanelVertical,
	VendingMachineCanvas,
	VendingMachineObject,
	VMBuyConfirmCanvas,
	SimpleVignette,
	Tutorial,
	TutorialContent,
	TutorialVignette,
	TutorialTapHand,
	TutorialTapZone,
	InfiniteHeartsTimer,
	Padlock,
	LevelSimpleStats,
	RateYesNo,
	RatePrompt,
	CoinsGemsOverlay,
	GiftingDialog,
	/// <summary>
	/// This is the last key, so new keys go after it.
	/// </summary>
	NeighbourEntry
}

}
