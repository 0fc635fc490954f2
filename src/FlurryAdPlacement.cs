/// <summary>
/// Names three placements; BannerBottom is the zero value an unset field holds.
/// </summary>
public enum FlurryAdPlacement {
	BannerBottom,
	BannerTop,
	FullScreen
}
