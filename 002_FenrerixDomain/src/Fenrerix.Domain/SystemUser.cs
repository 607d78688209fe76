/*
 * Non-personal user with the fixed SystemUserId, System type and a constant name.
 */
namespace Fenrerix.Domain;

public class SystemUser : AbstractUser
{
    public SystemUser()
    {
        UserId = SystemUserId;
        UserType = UserType.System;
    }

    public override string GetUserName()
        => "Systembruger";
}
