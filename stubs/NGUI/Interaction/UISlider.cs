// Stand-in for NGUI's UISlider: a progress bar the player can set; here only its value is kept (no thumb dragging).
public class UISlider : UIProgressBar
{
}
