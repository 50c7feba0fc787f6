/*
 * Keeps a static registry of scene cameras by string id and decides which one is active. Init
 * finds one object of each type listed in CameraTypeMap, registers it under its key, finds the
 * follow camera, and activates the world camera. A switch enables the new camera, disables the
 * previous one, and calls CopyFrom on the new camera so that it takes over the previous pose. It
 * then points the follow camera and the sprite draw-order root at the new Camera. Dispose empties
 * the registry and forgets the active camera but keeps followCamera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Kitty.Managers;
using Kitty.Misc;
using Kitty.Rendering.Sprites;
using Kitty.GameStates.World;
using Kitty.Utils;
using gs;

namespace Kitty.Managers
{

    public static class CameraManager
    {
        static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Kitty.Utils.DefaultLogger>();

        /// <summary>
        /// Init registers the first object of each of these types found in the scene under its key.
        /// </summary>
        public static Dictionary<string, System.Type> CameraTypeMap = new Dictionary<string, System.Type>()
        {
            { CAMERA_ID_WORLD, typeof(WorldCamera) },
            { CAMERA_ID_NARRATIVE, typeof(NarrativeCamera) },
        };

        public const string CAMERA_ID_WORLD = "world";
        public const string CAMERA_ID_NARRATIVE = "narrative";

        private static Dictionary<string, Kitty.GameStates.World.BaseCamera> cameraMap = new Dictionary<string, BaseCamera>();
        /// <summary>
        /// Null before Init, after Dispose, and when the world camera could not be found.
        /// </summary>
        private static BaseCamera activeCamera = null;
        private static CameraFollowCamera followCamera = null;

        public static Kitty.GameStates.World.BaseCamera ActiveCamera
        {
            get
            {
                // Falls back to the world camera. If it is not registered, GetCamera logs an
                // error, null is returned, and the lookup is retried on the next access.
                if (activeCamera == null)
                    activeCamera = GetCamera(CAMERA_ID_WORLD);
                return activeCamera;
            }
        }


        public static void Init()
        {
            Core.Profiling.SessionProfiler.RecordSample(BootController.BootProfileString);

            // find and register cameras by type in our world map
            foreach (string key in CameraTypeMap.Keys)
            {
                // A type with no instance in the scene is logged and skipped, leaving its id
                // unregistered.
                UnityEngine.Object camera = UnityEngine.Object.FindObjectOfType(CameraTypeMap[key]);
                if (camera != null && camera is BaseCamera)
                {
                    RegisterCamera(key, camera as BaseCamera);
                }
                else
                {
                    logger.Error("Could not find a BaseCamera in the scene of type '{0}'!", CameraTypeMap[key]);
                }
            }

            // there is only ever one of these
            followCamera = UnityEngine.Object.FindObjectOfType<CameraFollowCamera>();

            // default to world camera
            SwitchActiveCamera(CAMERA_ID_WORLD);

            Core.Profiling.SessionProfiler.RecordSample(BootController.BootProfileString);
        }

        public static void Dispose()
        {
            if (cameraMap != null)
            {
                cameraMap.Clear();
            }
            // followCamera is not cleared here; it is replaced on the next Init.
            activeCamera = null;
        }

        public static void RegisterCamera(string cameraId, Kitty.GameStates.World.BaseCamera baseCamera)
        {
            if (cameraMap.ContainsKey(cameraId))
            {
                logger.Warn("The camera map already contains a camera stored with cameraId '{0}'. It will be overriden with the new camera.", cameraId);
            }

            // A duplicate id replaces the earlier camera; activeCamera keeps pointing at the old
            // one until the next switch.
            cameraMap[cameraId] = baseCamera;
        }

        public static void SwitchActiveCamera(string cameraId, string stayWithinBoundsCameraId = null)
        {
            BaseCamera newCamera = null;

            if (!cameraMap.TryGetValue(cameraId, out newCamera))
            {
                logger.Error("Couldn't find camera with id '{0}'!", cameraId);
                return;
            }

            BaseCamera stayWithinBounds = null;
            // A null or empty bounds id means no bounds camera. An unknown bounds id cancels the
            // whole switch.
            if (!String.IsNullOrEmpty(stayWithinBoundsCameraId) && !cameraMap.TryGetValue(stayWithinBoundsCameraId, out stayWithinBounds))
            {
                logger.Error("Couldn't find bounds camera with id '{0}'!", stayWithinBoundsCameraId);
                return;
            }

            SwitchActiveCamera(newCamera, stayWithinBounds);
        }

        public static void SwitchActiveCamera(BaseCamera newCamera, BaseCamera stayWithinBoundsCamera = null)
        {
            if (newCamera == null)
            {
                logger.Error("Trying to switch the active camera to null!");
                return;
            }

            // Switching to the camera that is already active does nothing, so no CopyFrom runs.
            if (activeCamera == newCamera)
                return;

            BaseCamera prevCamera = activeCamera;

            activeCamera = newCamera;
            // The new camera is enabled before the previous one is disabled.
            activeCamera.Camera.enabled = true;

            if (prevCamera != null)
            {
                prevCamera.Camera.enabled = false;
                // The first switch after Init or Dispose has no previous camera, so nothing is
                // copied.
                newCamera.CopyFrom(prevCamera, stayWithinBoundsCamera);
            }

            // change the selected camera for other non-camera dependent systems
            if (followCamera != null)
            {
                followCamera.TargetCamera = newCamera.Camera;
            }

            if (SpriteDrawOrderRoot.Instance != null)
            {
                SpriteDrawOrderRoot.Instance.Camera = newCamera.Camera;
            }
        }

        public static BaseCamera GetCamera(string cameraId)
        {
            BaseCamera toReturn;
            // Logs and returns null for an unknown id; callers must handle null.
            if (!cameraMap.TryGetValue(cameraId, out toReturn))
            {
                logger.Error("Could not find camera with id '{0}'!", cameraId);
                return null;
            }

            return toReturn;
        }

        /// <summary>
        /// Calls UnFollowTarget on every registered camera, including inactive ones.
        /// </summary>
        public static void UnFollowAllTargets()
        {
            foreach (var kvp in cameraMap)
            {
                kvp.Value.UnFollowTarget();
            }
        }

    }

}
