namespace sydeTro.RevitPlugin.Model.Configuration
{
    public class SydetroUserConfiguration
    {
        public string UserName { get; set; }
        /// <summary>
        /// Password is held as a plain string alongside the user name; ConfigurationStore encrypts
        /// it in its file.
        /// </summary>
        public string Password { get; set; }
        public bool MemoriseUsername { get; set; }
        public bool MemorisePassword { get; set; }
    }

}
