using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;

namespace DicomViewer.ViewModel
{

    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Must be set before any GetInstance call, including the one MainViewModel makes when
            // opening fusion views.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<DicomFileViewModel>();
            // SimpleIoc hands back one shared instance per type, so every binding to Main sees the
            // same tabs.
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public DicomFileViewModel DicomFileViewModel
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DicomFileViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
