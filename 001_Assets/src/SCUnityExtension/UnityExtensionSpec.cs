namespace DALRITRO.UnityExtention
{
    /// <summary>
    /// Profile of unity extension 
    /// </summary>
    public static class UnityExtensionSpec
    {
        /// <summary>
        /// Layer Ground
        /// </summary>
        public const string LAYER_GROUND = "ground";
        /// <summary>
        /// Layer scene
        /// </summary>
        public const string LAYER_SCENE = "scene";
        /// <summary>
        /// Layer role
        /// </summary>
        public const string LAYER_ROLE = "role";
        /// <summary>
        /// Layer effect
        /// </summary>
        public const string LAYER_EFFECT = "effect";
        /// <summary>
        /// Layer UI
        /// </summary>
        public const string LAYER_UI = "UI";
        /// <summary>
        /// Layer camera
        /// </summary>
        public const string LAYER_CAMERA = "camera";
        /// <summary>
        /// the bundle suffix
        /// </summary>
        public static readonly string BUNDLESUFFIX = ".assetbundle";
    }
}
