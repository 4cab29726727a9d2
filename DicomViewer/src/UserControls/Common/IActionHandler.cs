/*
 * A contract pairing an action with its reversal, so it can be applied and undone.
 */
namespace DicomViewer.UserControls.Common
{
    public interface IActionHandler
    {
        void Do();

        void Undo();
    }
}
