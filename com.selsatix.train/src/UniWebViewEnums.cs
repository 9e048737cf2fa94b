/// <summary>
/// Option enums for the web view; the controller only ever passes UniWebViewTransitionEdge.None.
/// </summary>
public enum UniWebViewContentInsetAdjustmentBehavior {
 Automatic,
 ScrollableAxes,
 Never,
 Always

}
public enum UniWebViewToolbarPosition {
 Top,
 Bottom

}
public enum UniWebViewTransitionEdge {
 None,
 Top,
 Left,
 Bottom,
 Right

}
