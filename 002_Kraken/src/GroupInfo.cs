/// <summary>
/// The user's clan membership; each Active* property returns null while the role is PENDING and the
/// stored value otherwise, so a pending member yields no active clan id, name, tag or avatar.
/// groupAvatarId can also be null on its own.
/// </summary>
public class GroupInfo
{
    public int groupId;
    public Role role;
    public string groupName;
    public string groupTag;
    public int? groupAvatarId;
    public string title;

    public int? ActiveGroupId
    {
        get
        {
             return (this.role == Role.PENDING) ? null : (int?)this.groupId;
        }
    }

    public string ActiveGroupName
    {
        get
        {
            return (this.role == Role.PENDING) ? null : this.groupName;
        }
    }

    public string ActiveGroupTag
    {
        get
        {
            return (this.role == Role.PENDING) ? null : this.groupTag;
        }
    }

    public int? ActiveGroupAvatarId
    {
        get
        {
            return (this.role == Role.PENDING) ? null : this.groupAvatarId;
        }
    }
}
