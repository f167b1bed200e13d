/*
 * Login details that Appsetting saves encrypted, including the password and the auto-login choice.
 */
namespace VisibilityWPF.DTO
{
    /// <summary>
    /// 用户信息
    /// </summary>
    internal class UserInfo
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool AutoLogin { get; set; }
    }
}
