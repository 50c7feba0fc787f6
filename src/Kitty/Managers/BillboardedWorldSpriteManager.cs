/*
 * Sprites can register before Init or after Dispose; they are only turned while the single lazily
 * made instance is subscribed to the proxy's LateUpdate. Dispose unsubscribes and forgets every
 * sprite, and sprites destroyed without unregistering are pruned during the per-frame pass.
 */
using System.Collections.Generic;
using Kitty.Misc;

namespace Kitty.Managers
{
    /// <summary>
    /// Keeps the world's billboarded sprites facing the active camera: each BillboardedWorldSprite registers
    /// itself on Start and is turned after every frame (LateUpdate) while the world is loaded (Init to Dispose).
    /// </summary>
    public class BillboardedWorldSpriteManager
    {
        private static BillboardedWorldSpriteManager instance;

        private readonly List<BillboardedWorldSprite> sprites = new List<BillboardedWorldSprite>();
        private bool initialized;

        public static BillboardedWorldSpriteManager Instance
        {
            get { return instance ?? (instance = new BillboardedWorldSpriteManager()); }
        }

        public void Init()
        {
            // Without this guard a second Init would subscribe OnLateUpdate twice and turn every
            // sprite twice per frame.
            if (initialized)
            {
                return;
            }
            initialized = true;
            MonoBehaviourProxy.Instance.LateUpdateEvent += OnLateUpdate;
        }

        public void Dispose()
        {
            if (initialized)
            {
                initialized = false;
                MonoBehaviourProxy.Instance.LateUpdateEvent -= OnLateUpdate;
            }
            // This runs even when Init never ran, so sprites registered early are dropped as well.
            sprites.Clear();
        }

        public void Register(BillboardedWorldSprite sprite)
        {
            if (!sprites.Contains(sprite))
            {
                sprites.Add(sprite);
            }
        }

        public void Unregister(BillboardedWorldSprite sprite)
        {
            sprites.Remove(sprite);
        }

        private void OnLateUpdate()
        {
            // Walking backwards lets RemoveAt drop an entry without skipping the next one. Unity
            // objects that were destroyed compare equal to null, so this removes sprites that were
            // never unregistered.
            for (int i = sprites.Count - 1; i >= 0; i--)
            {
                if (sprites[i] == null)
                {
                    sprites.RemoveAt(i);
                    continue;
                }
                sprites[i].UpdateTransform();
            }
        }
    }
}
