// The chosen controls: 0 drag on the ball, 1 the on-screen controls (GUIReferences.controls).
public static class ControlsController
{
    public static int actualControlsIndex;
}
