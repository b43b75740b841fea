// Stand-in for Mesh Baker (DigitalOpus.MB.Core.ShaderTextureProperty): a shader texture property name and its normal-map flag.
namespace DigitalOpus.MB.Core
{
    public class ShaderTextureProperty
    {
        public string name;
        public bool isNormalMap;

        public ShaderTextureProperty(string name, bool isNormalMap)
        {
            this.name = name;
            this.isNormalMap = isNormalMap;
        }
    }
}
