/*
 * Response carrying a list of users.
 */
using System.Collections.Generic;

public class UsersPacket
{
    public List<User> users;
}
