namespace Activation
{
    public interface IActivationTypeSelectionController
    {
        void Next();
    }

    /// <summary>
    /// Moves on from the activation type selection: the free evaluation after the user confirms it,
    /// the subscription number to the screen where it is entered.
    /// </summary>
    public class ActivationTypeSelectionController : IActivationTypeSelectionController
    {
        private readonly ActivationTypeSelectionView m_view;

        public ActivationTypeSelectionController(ActivationTypeSelectionView view)
        {
            m_view = view;
        }

        public void Next()
        {
            if (m_view.GetEvaluationSelected() && !m_view.ConfirmActivation())
            {
                return;
            }
            m_view.SetActivating(true);
            m_view.CloseView();
        }
    }
}
