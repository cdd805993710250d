/*
 * Declares calls that bracket a viewpoint sequence and its frames, plus queries about sequence
 * progress.
 */
namespace Priteza.PritezaViewer.Layout.Scene3D.ViewpointsAnimation
{
    public interface IViewpointsAnimatorTimeController
    {
        void StartViewpointsSequence(int duration);

        void EndViewpointsSequence();

        void StartFrame();
        
        void EndFrame();
        
        /// <summary>
        /// A stereo frame ends once per eye, chosen by leftEye.
        /// </summary>
        void EndStereoFrame(bool leftEye);

        bool IsViewpointsSequenceCompletelyAnimated();

        float GetViewpointsSequencePart();
    }
}
