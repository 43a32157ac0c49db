/// <summary>
/// A reward that the ad platform validates once a video for its placement has been watched.
/// </summary>
public interface IVideoRewardProvider
{
    string Placement { get; }

    string FullVideoIdentifier { get; }

    void OnRewardValidated();
}
