/*
 * Contract for types that write themselves to a binary stream and rebuild themselves from one.
 */
using System.IO;

namespace LorreNor.Common
{
    public interface ISavable
    {
        void SaveObject(BinaryWriter writer, int? version = null);
        void ReadObject(BinaryReader reader);
    }
}
