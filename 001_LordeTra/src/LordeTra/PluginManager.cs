namespace LordeTra
{
    // The camera model of the table; CameraConfigUtils picks the camera library by it.
    public class PluginManager : SingletonClass<PluginManager>
    {
        public PluginCameraType pluginCameraType;
    }
}
