/*
 * Holds process-wide state: the settings XML path under the user's Documents folder, an OpenGL
 * flag, and the ParaConfig instance MainWindow saves there on close.
 */
using DicomViewer.Data.Dtos;
using System;

namespace DicomViewer
{
    public static class GlobalVal
    {
        public static readonly string ParaConfigFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "//MelveLioConfig//paraConfig.xml";
        public static bool OpenGLCanUse = true;
        public static ParaConfigDto ParaConfig = new ParaConfigDto();
    }
}
