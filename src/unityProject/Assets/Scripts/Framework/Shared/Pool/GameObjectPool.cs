using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Core.Pool
{
    /// <summary>
    /// Creates a generic game object pool for reusing and saving memory
    /// This object pool requires a template component the T to be passed in
    /// and it will instantiate copies and return them based on free requests to
    /// ensure they are cleaned up and never actually allocated and deallocated.
    /// A pool can have <i>Count</i> number of elements in it disabled and
    /// ready for use. If requesting more that the pool, it will Create more and add them
    /// to the pool, and return one of those.
    /// </summary>
    /// <typeparam name="T">Type of Unity Component/MonoBehavior to enable pooling for</typeparam>
    public class GameObjectPool<T> where T : MonoBehaviour
    {
        // all pool elements are located under pool container
        private const string POOL_CONTAINER_NAME = "GameObjectPool";

        // all source pool elements are located under pool container
        private const string POOL_TEMPLATE_FORMAT = "{0}-Template";

        // all instanced pool elements are locaed under pool container
        private const string POOL_INSTANCE_FORMAT = "{0}-Instance";

        // all pool containers are located under pool container
        private const string POOL_NAME_FORMAT = "{0}-Pool";

        // hierarchy gameobject transform source pool elements, and template are children of
        private Transform poolContainer;

        // UnityComponent source containing SOURCE to be used for Instance creation
        private T template;

        // all instances created with Create()
        private List<T> instances;

        // the free objects that can be used during Get()
        private Stack<T> freeList;
        
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger( "Core.GameObjectPool" );


        /// <summary>
        /// Ctor to create an object pool of a specific size
        /// </summary>
        /// <param name="template">The Template to use as a source for all clones when creating spare</param>
        /// <param name="initialCount">The number of instances to create and disable initially</param>
        public GameObjectPool(T template, int initialCount)
        {
            this.template = template;

            // can't generate unless we have a valid template
            if (template == null)
                throw new ArgumentNullException("template", "Passing a null template to GameObjectPool.");

            GameObject RootContainer = GameObject.Find(POOL_CONTAINER_NAME);
            if (RootContainer == null)
            {
                RootContainer = new GameObject(POOL_CONTAINER_NAME);
            }

            // create our own container on scene, just focused on this particular pool type
            poolContainer = new GameObject(string.Format(POOL_NAME_FORMAT, typeof(T).ToString())).transform;
            poolContainer.SetParent(RootContainer.transform, false);

            // our root template is underneath our container object
            template.name = string.Format(POOL_TEMPLATE_FORMAT, typeof(T).ToString());
            template.transform.SetParent(poolContainer, false);

            // create our lists and prephsae the exact number of objects we're requesting
            instances = new List<T>(initialCount);
            freeList = new Stack<T>(initialCount);

            // initial count objects to be made available at all times
            for (int i = 0; i < initialCount; ++i)
            {
                Free(Create());
            }
        }

        /// <summary>
        /// Changes the active state to false and returns the instance
        /// to the object pool for re-use 
        /// </summary>
        /// <param name="instance">The instance to return to the pool</param>
        public void Free(T instance)
        {
            // have to return an instance not null
            if (instance == null)
            {
                GameObjectPool<T>.logger.Warn( "Attempting to return a null object to a GameObjectPool." );
                return;
            }

            // call appropriate Unity shutdown functionality
            if (instance.gameObject.activeSelf)
                instance.gameObject.SetActive(false);

            // stick back under our pool parent transform
            instance.transform.SetParent(poolContainer, false);

            // ensure it's not already free (and don't want to double-pool it)
            if (!freeList.Contains(instance))
            {
                freeList.Push(instance);

                // ensure it's in the list of instances in case it was removed because it was null (see reset)
                if (!instances.Contains(instance))
                {
				    instances.Add(instance);
                }

                // notify IPoolable scripts
                foreach (IPoolable script in instance.GetComponents<MonoBehaviour>().OfType<IPoolable>())
                {
                    script.OnFree();
                }
            }
        }

        /// <summary>
        /// Destroys the template, and all instances
        /// on the pool to fully reset memory
        /// </summary>
        public void Dispose()
        {
            Reset();

            for (int i = 0, iMax = instances.Count; i < iMax; ++i)
            {
                T instance = instances[i];
                foreach (var script in instance.GetComponents<MonoBehaviour>().OfType<IDisposable>())
                    script.Dispose();

                UnityEngine.Object.Destroy(instance.gameObject);
            }

            instances.Clear();
            freeList.Clear();

            // destroy any template, and container objects
            if (template != null)
            {
                UnityEngine.Object.Destroy(template.gameObject);
                template = null;
            }
            if (poolContainer != null)
            {
                UnityEngine.Object.Destroy(poolContainer.gameObject);
                poolContainer = null;
            }
        }

        /// <summary>
        /// Returns a single free object, ready to be used. Does not enable the object
        /// since that is up to the caller.
        /// </summary>
        public T Get()
        {
            T instance = null;

            // pop free instances until one returns (some could be destroyed outside of the pool)
            while (!instance && freeList.Count > 0)
            {
                instance = freeList.Pop();
            }

            // if there are none, create one
            if (instance == null)
            {
                instance = Create();
            }

            foreach (IPoolable script in instance.GetComponents<MonoBehaviour>().OfType<IPoolable>())
            {
                script.OnGet();
            }

            return instance;
        }

        /// <summary>
        /// Resets the object pool back to a free list containing
        /// all of the free instances (if something requested more than pool amount
        /// to find larger use of memory, still make base memory available - reset to
        /// those origins.
        /// </summary>
        public void Reset()
        {
            // check all final allocations check if instances are missing
            // (if a scene reset or whatever, and the final instances, from Create may have been deleted)
            for (int i = instances.Count - 1; i >= 0; i--)
            {
                T instance = instances[i];

                // if instance is no longer allocated, remove it from list
                if (instance == null)
                {
                    instances.RemoveAt(i);
                    continue;
                }

                // if it isn't in the free list, need to free it
                if (!freeList.Contains(instance))
                    Free(instance);
            }
        }

        /// <summary>
        /// Creates a new instance ready for use. If it's under our desired amount of storage (initialCount)
        /// awesome, if it's a pool for more - it will create these one at a time
        /// </summary>
        private T Create()
        {
            T instance = GameObjectUtils.InstantiateByComponent(template);
            instance.name = string.Format(POOL_INSTANCE_FORMAT, typeof(T).ToString());
            instance.gameObject.SetActive(false);
            instances.Add(instance);
            return instance;
        }

        /// <summary>
        /// Failsafe in case someone replaces the template, but doesn't free the current one
        /// </summary>
        public T Template
        {
            get { return template; }
            set { template = value; }
        }
    }
}
