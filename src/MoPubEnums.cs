/// <summary>
/// Declares three enums: ad positions, position types and banner sizes, each numbered from zero.
/// </summary>
public enum MoPubAdPosition {
	TopLeft,
	TopCenter,
	TopRight,
	Centered,
	BottomLeft,
	BottomCenter,
	BottomRight,
	Custom,
}

public enum MoPubPosType {
	Min,
	Center,
	Max,
	FollowGameObjectPos,
	Custom,
}

/// <summary>
/// Size320x50 is 0, the default.
/// </summary>
public enum MoPubBannerType {
	Size320x50,
	Size300x250,
	Size728x90,
	Size160x600
}
