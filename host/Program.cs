// The start: does the engine's part and no more. It makes the boot scene's object with App.GameBoot
// (its Inspector fields left as a scene without prefabs leaves them), runs frames of the engine
// stand-in's player loop until the street scene's load is done or a frame limit passes, and prints the log.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frameLimit = args.Length > 0 ? int.Parse(args[0]) : 600;

            GameObject boot = new GameObject("GameBoot");
            boot.AddComponent<App.GameBoot>();

            int frame = 0;
            while (frame < frameLimit && !SceneManager.GetSceneByName("AmbitiousStreet").isLoaded)
            {
                PlayerLoop.RunFrame();
                frame++;
            }

            bool streetLoaded = SceneManager.GetSceneByName("AmbitiousStreet").isLoaded;
            System.Console.WriteLine("Host: ran " + frame + " frames; street scene " + (streetLoaded ? "loaded" : "not loaded") + ".");
            return 0;
        }
    }
}
