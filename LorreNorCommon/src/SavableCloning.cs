/*
 * Copies an ISavable by saving it into a memory stream, rewinding, and reading those bytes into a
 * new instance of the same type.
 */
using System;
using System.IO;

namespace LorreNor.Common
{
    public static class SavableCloning
    {
        public static T CreateClone<T>(this T item) where T : ISavable
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            item.SaveObject(bw);
            ms.Position = 0;

            BinaryReader br = new BinaryReader(ms);
            // T needs a public parameterless constructor; otherwise Activator throws.
            T newItem = (T)Activator.CreateInstance(typeof(T));
            newItem.ReadObject(br);

            br.Close();
            bw.Close();

            ms.Close();

            return newItem;
        }
    }
}
