namespace Talrenix.PcControls
{
    /// <summary>
    /// Represents a method used to change the password.
    /// </summary>
    /// <param name="oldpassword">current password</param>
    /// <param name="newpassword">new password</param>
    /// <param name="confirmpassword">confirmation of the new password</param>
    /// <returns>true if the password was changed.</returns>
    public delegate bool ChangePasswordEventHandler(string oldpassword, string newpassword, string confirmpassword);
}
