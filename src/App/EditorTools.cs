/*
 * Static helpers for editor-side tasks. At runtime, DeletePlayerPrefs clears every stored
 * PlayerPref. Both scene-loading overloads go through one routine that creates a container
 * GameObject, attaches a private MonoBehaviour to it and runs a coroutine there. That coroutine
 * only logs an error and stops, so onFinish is never invoked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace App
{
    public class EditorTools
    {
        public static void DeletePlayerPrefs()
        {
            PlayerPrefs.DeleteAll();
        }

        public static void BuildAssetBundles()
        {

        }

        public static void RebuildSceneListAll()
        {

        }

        public static void CallPublicStaticEditorMethod( string className, string methodName, object[] parameters = null )
        {

        }

        public static void CheckoutAsset( string assetPath )
        {

        }

        public static void RefreshAssets()
        {

        }

        public static IEnumerable<string> GetSceneNamesFromBuildSettings( string substring = null )
        {
            return null;
        }

        /// <summary>
        /// Both overloads box the index or the name as object, so one intermediate method serves
        /// them both.
        /// </summary>
        public static void LoadSceneIntoNewEmptyObject( int sceneNum, UnityAction<GameObject> onFinish )
        {
            LoadSceneIntermediate( sceneNum, onFinish );
        }

        public static void LoadSceneIntoNewEmptyObject( string sceneName, UnityAction<GameObject> onFinish )
        {
            LoadSceneIntermediate( sceneName, onFinish );
        }

        /// <summary>
        /// StartCoroutine is an instance method of MonoBehaviour, so the static class needs this
        /// component on a fresh object to host the coroutine. The object stays in the scene
        /// afterwards.
        /// </summary>
        static void LoadSceneIntermediate( object sceneNameOrNumber, UnityAction<GameObject> onFinish )
        {
            var sceneParentObj = new GameObject( "SceneContainer" );
            var loader = sceneParentObj.AddComponent<SceneLoaderBehaviour>();

            loader.StartCoroutine( LoadSceneIntoNewEmptyObjectByNameOrNumber( sceneParentObj, sceneNameOrNumber, onFinish ) );
        }

        static IEnumerator LoadSceneIntoNewEmptyObjectByNameOrNumber( GameObject sceneParentObj, object sceneNameOrNumber, UnityAction<GameObject> onFinish )
        {
            Debug.LogError( "This function only works from within the editor." );
            yield break;
        }

        public static void WriteStringToFile( string filePath, string fileContents )
        {
        }

        private class SceneLoaderBehaviour : MonoBehaviour
        {
        }
    }
}
