/*
 * Deliberately ends the running app in one of four ways so that a failure path can be exercised.
 * TriggerCrashBy creates a new GameObject carrying this component and sets Method. On the first
 * Update, the chosen method runs once, guarded by hasRun.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Kitty.Misc
{
    public class CrasherGameObject : MonoBehaviour
    {
        public enum CrasherMethod
        {
            NullPointer, IndexOutOfRange, OutOfMemory, AndroidForceCrash
        }

        bool hasRun = false;

        private List<int[]> _memBlock = new List<int[]>();

        public CrasherMethod Method { get; set; }

        public static void TriggerCrashBy(CrasherMethod method)
        {
            var crasherGameObject = new GameObject("Crasher (" + method.ToString() + ")").AddComponent<CrasherGameObject>();
            crasherGameObject.Method = method;
        }

        void Start()
        {

        }

        private void Update()
        {
            // hasRun limits the work to a single frame, except for OutOfMemory, which clears the
            // flag so allocation repeats every frame.
            if (hasRun)
            {
                return;
            }
            hasRun = true;
            
            switch (Method)
            {
                case CrasherMethod.NullPointer:
                    // GetNullPointer returns null, so calling ToString on it throws a
                    // NullReferenceException.
                    GetNullPointer().ToString();
                    break;
                case CrasherMethod.IndexOutOfRange:
                    // Index 2 + min(1, 5) = 3 on a two-element array throws an
                    // IndexOutOfRangeException.
                    PerformBadArrayAccess(2,5);
                    break;
                case CrasherMethod.OutOfMemory:
                    // Adds 25 one-megabyte blocks per frame.
                    SwallowMemory(1, 25);
                    hasRun = false;
                    break;
                case CrasherMethod.AndroidForceCrash:
                    AndroidForceAppCrash();
                    break;
                default:
                    break;
            }
        }

        public static object GetNullPointer()
        {
            object obj = null;
            return obj;
        }

        public static void PerformBadArrayAccess(int arraySize, int exceedArrayBy)
        {
            var index = arraySize + Mathf.Min(1, exceedArrayBy);
            var value = 666;
            int[] array = new int[arraySize];

            array[index] = value;
        }

        public void SwallowMemory(int blockSizeInMB, int blockCount)
        {
            const int INT_SIZE = sizeof(int);
            const int BYTES_IN_KB = 1024;
            // With 4-byte ints this gives 256 ints per KB and 262144 per MB, so a blockSizeInMB of
            // 1 gives a 1 MB block.
            int intsInKB = BYTES_IN_KB / INT_SIZE;
            int intsInMB = BYTES_IN_KB * intsInKB;
            int intBlockSize = intsInMB * blockSizeInMB;

            for (int i = 0; i < blockCount; i++)
            {
                // Blocks stay referenced by _memBlock, so the garbage collector cannot free them
                // and memory use keeps growing.
                _memBlock.Add(new int[intBlockSize]);
            }
        }

        public void AndroidForceAppCrash()
        {
            // Fetches the current Android activity through Unity's player class and passes it to a
            // Java method named forceAppCrash. This only works on Android.
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jo = new AndroidJavaObject("net.hockeyapp.exampleunityplugin.ExampleClass");
            jo.Call("forceAppCrash", currentActivity);
        }
    }
}
