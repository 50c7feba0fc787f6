using gs;
using log = gs.log;

namespace Kitty.DataModel
{
    /// <summary>
    /// SocialHelpDef defines the properties associated with social help requests.
    /// </summary>
    public class SocialHelpDef : BaseDefinition
    {
        /// <summary>
        /// Config root for social help entries. The full path is "socialhelp.&lt;id&gt;".
        /// </summary>
        public const string CONFIG_PATH = "socialhelp";

        public const string MAX_REQUESTS_PER_ORDER_SET = "maxrequestsperorderset";

        protected static log.Logger logger = LoggerFactory.GetLogger<SocialHelpDef>();

        private string cachedType;

        private int cachedMaxRequestsPerOrderSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="SocialHelpDef"/> class.
        /// </summary>
        /// <param name="id">Unique identifier.</param>
        public SocialHelpDef(string id)
                : base(id)
        {
            this.fullConfigPath = string.Format("{0}.{1}", CONFIG_PATH, id);
            this.CacheGSData();
        }

        /// <summary>
        /// Cache the GSData associated with this social help definition.
        /// </summary>
        protected override void CacheGSData()
        {
            // The type is the definition id itself, so id "water" gives Type "water".
            this.cachedType = this.id;
            // A missing, zero or negative limit is replaced by 1. MaxRequestsPerOrderSet is
            // therefore always at least 1.
            if (!this.TryGetConfigProperty(MAX_REQUESTS_PER_ORDER_SET, out this.cachedMaxRequestsPerOrderSet)
                || this.cachedMaxRequestsPerOrderSet <= 0)
            {
                logger.Warn("Missing/invalid Max Requests Per Order Set, defaulting to 1");
                this.cachedMaxRequestsPerOrderSet = 1;
            }
        }

        /// <summary>
        /// Gets the type associated with this definition.
        /// </summary>
        public string Type
        {
            get { return this.cachedType; }
        }

        public int MaxRequestsPerOrderSet
        {
            get { return this.cachedMaxRequestsPerOrderSet; }
        }
    }
}
