// Stand-in for Mesh Baker (DigitalOpus.MB.Core.ShaderTextureProperty): the type that a signature in the code names; nothing of it is used.
namespace DigitalOpus.MB.Core
{
    public class ShaderTextureProperty
    {
    }
}
