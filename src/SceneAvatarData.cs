/// <summary>
/// Groups avatar, pose and emotion resources. Clone makes a new holder that shares the same ResItem
/// instances.
/// </summary>
public class SceneAvatarData
{
    public ResItem avatar;
    public ResItem pose;
    public ResItem emotion;

    public SceneAvatarData Clone()
    {
        return new SceneAvatarData
        {
            avatar = this.avatar,
            pose = this.pose,
            emotion = this.emotion
        };
    }
}
