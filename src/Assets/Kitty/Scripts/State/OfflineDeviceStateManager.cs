/*
 * Device-only state manager used when no server URL is set. Updates go through a per-frame buffer,
 * and FlushImmediate pushes that buffer and commits store-backed persistence without any network
 * request.
 */
using System;

using gs;
using gs.connection;
using gs.data;
using gs.environment;
using gs.log;
using gs.persist;
using gs.state;
using gs.system;

namespace Kitty.State
{
    public class OfflineDeviceStateManager 
        : DeviceStateManager, IDisposable
    {
        private readonly FrameUpdateBuffer frameUpdateBuffer;

        private readonly ImmediateFlushResponder immediateFlushResponder;

        /// <summary>
        /// The buffer and responder are built in the constructor, so they are never null and need
        /// no checks below.
        /// </summary>
        public OfflineDeviceStateManager(SystemServices sys, gs.environment.Environment env, DeviceOnlyPersistence pers)
            : base(sys, env, pers)
        {
            this.frameUpdateBuffer = new FrameUpdateBuffer(base.Update);
            this.immediateFlushResponder = new ImmediateFlushResponder(this.FlushImmediate);
        }

        public virtual void Dispose()
        {
            this.immediateFlushResponder.Dispose();
        }

        public override void Update()
        {
            this.frameUpdateBuffer.Update();
        }

        public virtual void FlushImmediate()
        {
            this.frameUpdateBuffer.Flush();

            if (this.pers is StorePersistence)
            {
                StorePersistence storePers = this.pers as StorePersistence;
                storePers.Commit();
            }
        }
    }
}
