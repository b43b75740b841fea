/*
 * Makes sure an extra-assets bundle is loaded before it is needed, and callers poll BundleReady to
 * learn when it is. CheckAssetBundleState either marks the bundle ready, loads it from a URL it
 * already knows, or first fetches the download URL and this platform's bundle hash from PlayFab
 * content and title data. LoadBundle then downloads it with a hash-versioned request while
 * reporting bytes to the loading screen. Any failure shows a retry dialog, whose action clears all
 * state and runs the check again.
 */
using Game.UI;
using System.Collections;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.Networking;

public class AssetBundleManager: MonoBehaviour
{
    static AssetBundleManager instance = null;
    AssetBundle extraAssetsBundle = null;
    UnityWebRequest bundleRequest;
    string bundleUrl;
    string bundleHash;

    /// <summary>
    /// On Android, for example, this gives extra_assets_hash_Android, the title-data key holding
    /// that platform's bundle hash.
    /// </summary>
    readonly string bundHashServerKey = string.Format("extra_assets_hash_{0}", Application.platform);

    public static AssetBundleManager Instance
    {
        get
        {
            // Created on first access and kept across scene loads.
            if (instance == null)
            {
                GameObject go = new GameObject("AssetBundleManager");
                instance = go.AddComponent<AssetBundleManager>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }

    public bool BundleReady { get; private set; }

    public LoadingScreenCanvasLogic.LoadingScreenModel LoadingModel { get; set; }

    public void CheckAssetBundleState()
    {
        // We need this only when there are some levels with extra assets
        if (App.StaticGameData.CurrentProgressData.GetTotalKeysEarned() < 8)
        {
            // Below 8 earned keys no load is attempted and the bundle counts as ready.
            BundleReady = true;
            return;
        }

        // First check is needed if the scene wasn't reloaded
        if (extraAssetsBundle == null)
        {
            // A request that is not null means a load is running or has failed; in either case
            // nothing new starts until ResetAndRetry disposes it.
            if (bundleRequest == null)
            {
                BundleReady = false;

                if  (string.IsNullOrEmpty(bundleUrl))   
                {

// This is a little bit hacky way to solve the problem if game was started without internet connection
// We use the only bundle version that we have in the game folder 
// couse it's useless to try to download patch if there is no internet, 
// but this won't work if we change the content of the assets at the server  
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        bundleUrl = "extra_assets";
                        // The hash is the one LoadBundle saved after the last successful load.
                        bundleHash = PlayerPrefs.GetString("last_bundle_hash");

                        StartCoroutine(LoadBundle());
                    } 
                    else
                    {
                        var platformName = Application.platform;

                        GetContentDownloadUrlRequest downloadUrlRequest = new GetContentDownloadUrlRequest
                        {
                            Key = "AssetBundles/" + platformName + "/extra_assets"
                        };

                        // Continues in OnGetDownloadUrlSuccess and then OnGetBundleHashSuccess
                        // before LoadBundle runs; an error at either step opens the retry dialog.
                        PlayFabClientAPI.GetContentDownloadUrl(downloadUrlRequest, OnGetDownloadUrlSuccess, OnPlayFabCallbackError);
                    }
                }
                else
                {
                    StartCoroutine(LoadBundle());
                }
            }
        }
    }

    IEnumerator LoadBundle()
    {
        // The third argument is the CRC, and 0 means no CRC check is made.
        bundleRequest = UnityWebRequest.GetAssetBundle(bundleUrl, Hash128.Parse(bundleHash), 0);
        bundleRequest.Send();

        // Polled once per frame, so the loading screen shows the byte count as it grows.
        while (!bundleRequest.isDone)
        {
            if (LoadingModel != null)
            {
                LoadingModel.downloadText = "Downloading additional assets: " + bundleRequest.downloadedBytes + " bytes";
            }
            yield return null;
        }

        // On error BundleReady stays false and the request is kept, so only the dialog's retry
        // starts the load again.
        if (bundleRequest.isError)
        {
            Debug.LogError(bundleRequest.error);
            ShowErrorMessage();
        }
        else
        {
            extraAssetsBundle = ((DownloadHandlerAssetBundle)bundleRequest.downloadHandler).assetBundle;
            // Saving the hash lets a later offline start reuse this version.
            PlayerPrefs.SetString("last_bundle_hash", bundleHash);
            PlayerPrefs.Save();

            BundleReady = true;
        }

        // The loading model is dropped after every attempt, so a caller must set it again to see
        // progress for the next load.
        if (LoadingModel != null)
        {
            LoadingModel.downloadText = null;
            LoadingModel = null;
        }
    }

    private void OnGetDownloadUrlSuccess(GetContentDownloadUrlResult result)
    {
        bundleUrl = result.URL;

        GetTitleDataRequest request = new GetTitleDataRequest()
        {
            Keys = new System.Collections.Generic.List<string>() { bundHashServerKey }
        };

        PlayFabClientAPI.GetTitleData(request, OnGetBundleHashSuccess, OnPlayFabCallbackError);
    }

    private void OnGetBundleHashSuccess(GetTitleDataResult result)
    {
        // If title data has no entry for this platform key, the retry prompt is shown.
        if (result.Data == null || !result.Data.TryGetValue(bundHashServerKey, out bundleHash))
        {
            Debug.LogError("Missing title data key " + bundHashServerKey);
            ShowErrorMessage();
            return;
        }
        StartCoroutine(LoadBundle());
    }

    void OnPlayFabCallbackError(PlayFabError error)
    {
        Debug.LogError(error.ErrorMessage);
        ShowErrorMessage();
    }

    void ShowErrorMessage()
    {
        var messagePrefab = App.UI.UIManager.Instance.UIPrefabs[App.UI.UIPrefabKey.InfoDialog];
        var message = OKMessageCanvasLogic.ShowMessage(messagePrefab,
            "AssetsError",
            StringUtility.Translate("AssetsNotLoaded"),
            "AssetsRetry",
            null,
            "event:/UI/Prompt_Error",
            ResetAndRetry);
        App.UI.UIManager.Instance.ShiftCanvasLayerUp(message);
    }

    void ResetAndRetry()
    {
        // Disposing clears the way for CheckAssetBundleState to start over; Unload(true) also
        // destroys objects loaded from the bundle.
        if (bundleRequest != null) {
            bundleRequest.Dispose();
            bundleRequest = null;
        }

        if (extraAssetsBundle != null)
        {
            extraAssetsBundle.Unload(true);
            extraAssetsBundle = null;
        }

        bundleUrl = null;
        bundleHash = null;

        CheckAssetBundleState();
    }
}
