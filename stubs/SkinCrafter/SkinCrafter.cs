// Stand-in for DMSoft.SkinCrafter, a commercial skinning library that no registry serves:
// the members NETbackup calls. It draws no skin and accepts no licence key.
namespace DMSoft
{
    public class SkinCrafter
    {
        public static void Init()
        {
        }
        public static void Terminate()
        {
        }
        public bool InitLicenKeys(string licensee, string company, string email, string serialkey)
        {
            return false;
        }
        public void InitDecoration(bool decorateAllForms)
        {
        }
        public bool LoadSkinFromFile(string path)
        {
            return System.IO.File.Exists(path);
        }
        public void ApplySkin()
        {
        }
        public void DeInitDecoration()
        {
        }
    }
}
