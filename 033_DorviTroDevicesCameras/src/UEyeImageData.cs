using System.Drawing;
using DorviTro.Core.Diagnostics;

namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Trieda nam určuje uložené zobrazene snímky.
    /// </summary>
    internal class UEyeImageData
    {
        /// <summary>
        /// Má v sebe smerník na dáta snímku.
        /// </summary>
        unsafe sbyte* data;

        /// <summary>
        /// Je to ID pamäte, v ktorej je naše uložené aktivné zobrazene z kamery.
        /// </summary>
        int memoryId;

        /// <summary>
        /// Príznak určuje či, bolo danému snímku alokované dané miesto v pamäti.
        /// </summary>
        bool allocated;

        /// <summary>
        /// Príznak určuje či, daný okamžitý snímok je zamknutý.
        /// </summary>
        bool locked;

        /// <summary>
        /// Určuje aktuálnu veľkosť snímku.
        /// </summary>
        Size imageSize;

        /// <summary>
        /// Má v sebe uloženy kolor snímku.
        /// </summary>
        UEyeColor color;

        /// <summary>
        /// Konštruktor triedy -> uEyeImageData.cs
        /// </summary>
        /// <param name="imageSize"></param>
        /// <param name="color"></param>
        public UEyeImageData(Size imageSize, UEyeColor color)
        {
            // Data, MemoryId and IsAllocated keep their defaults of null, 0 and false until they
            // are set.
            this.imageSize = imageSize;
            this.color = color;
            this.locked = false;
        }

        /// <summary>
        /// Metóda na alokáciu pamäte pre snímok v kamere.
        /// </summary>
        public unsafe void AllocateMemory(uint camera)
        {
            sbyte* memory;
            int id;
            int result = uEyeWrapper.is_AllocImageMem(camera, imageSize.Width, imageSize.Height, color.BitsPerPixel, &memory, &id);
            if (result == 0)
            {
                data = memory;
                memoryId = id;
            }
            allocated = (result == 0);
        }

        /// <summary>
        /// Metóda na uvoľnenie pamäte.
        /// </summary>
        public unsafe void FreeMemory(uint camera)
        {
            int result = uEyeWrapper.is_FreeImageMem(camera, data, memoryId);
            // The pointer is dropped even when freeing fails, so this object cannot retry the
            // free.
            data = null;
            if (result != 0)
            {
                Trace.WriteInfo(string.Format("Free image memory failed"));
            }
            
            // IsAllocated stays true only when the call returned a non-zero code. The wrapper
            // reads this flag to set its last message.
            allocated = (result != 0);
        }

        /// <summary>
        /// Vraciame, alebo nastavujeme smerník, ukazujúci na dáta aktivného snímku.
        /// </summary>
        public unsafe sbyte* Data
        {
            // This is a raw unmanaged pointer that the garbage collector does not track, and
            // FreeMemory sets it to null.
            get { return this.data; }
            set { this.data = value; }
        }

        /// <summary>
        /// Vraciame, alebo nastavujeme ID zodpovedajúcu danému aktivnému snímku.
        /// </summary>
        public int MemoryId
        {
            get { return this.memoryId; }
            set { this.memoryId = value; }
        }

        /// <summary>
        /// Vraciame, alebo nastavujeme príznak určujúci, či bolo daému aktívnemu snímku uložené miesto v pamäti.
        /// </summary>
        public bool IsAllocated
        {
            get { return this.allocated; }
            set { this.allocated = value; }
        }

        /// <summary>
        /// Vraciame, alebo nastavujeme príznak určujúci, či je daný snímok zamknutý.
        /// </summary>
        public bool IsLocked
        {
            get { return this.locked; }
            set { this.locked = value; }
        }

        /// <summary>
        /// Vraciame veľkosť snímku.
        /// </summary>
        public Size ImageSize
        {
            get { return this.imageSize; }
        }

        public UEyeColor Color
        {
            get { return this.color; }
        }
    }
}
