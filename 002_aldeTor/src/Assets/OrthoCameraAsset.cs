namespace aldeTor.Assets
{
    /// <summary>
    /// The view box of an orthographic camera, as OrthoCameraObject.SetFromAsset copies it.
    /// </summary>
    public class OrthoCameraAsset : Asset
    {
        public float left;
        public float right;
        public float top;
        public float bottom;
        public float near;
        public float far;
        public bool force_int_trans;
    }
}
