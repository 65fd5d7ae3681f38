internal partial class Module1 {
    /// <summary>
    /// Builds a region pointer at _Ptr as a copy of b. Both 32-bit words of the destination are
    /// zeroed first, so adg starts from an empty pointer. A null _Ptr skips construction, and the
    /// allocator argument is never read.
    /// </summary>
    internal static unsafe void ConstructRegionPtrCopy(std.RegionPtrAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* b) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        // done becomes true only after the body finishes. If adg throws, the finally block passes
        // the target to delete before the exception continues.
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = 0;
                *(int*)((int)_Ptr + 4) = 0;
                adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)b);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// Same zero-then-adg construction as ConstructRegionPtrCopy, but without the try/finally, so a
    /// throw from adg leaves the zeroed destination as it is.
    /// </summary>
    internal static unsafe void ConstructRegionPtrCopyUnchecked(std.RegionPtrAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* b) {
        bool flag = _Ptr != null;
        if (flag) {
            *(int*)_Ptr = 0;
            *(int*)((int)_Ptr + 4) = 0;
            adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)b);
        }
    }
    /// <summary>
    /// Copies the single 32-bit pointer word from b into the slot at _Ptr. The characters it points
    /// to are not copied, and a null slot is skipped.
    /// </summary>
    internal static unsafe void ConstructCharPtr(std.CharPtrAllocator* a, sbyte** _Ptr, sbyte** b) {
        sbyte** target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = *(int*)b;
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// A raw character pointer slot owns nothing, so there is nothing to release here.
    /// </summary>
    internal static unsafe void DestroyCharPtr(std.CharPtrAllocator* a, sbyte** _Ptr) {
    }
    internal static unsafe sbyte* ForwardCharPtr(sbyte* _Val) {
        return _Val;
    }
    internal static unsafe std.RegionPtrBase* ForwardRegionPtrBase(std.RegionPtrBase* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Releases each 8-byte element in [_First, _Last): the second word (offset 4) is passed to wl
    /// when non-zero, and the first word is left alone. The range must span a whole number of
    /// 8-byte elements, because the loop stops only when the cursor lands exactly on _Last.
    /// </summary>
    internal static unsafe void DestroyRegionPtrRange(std.RegionPtr* _First, std.RegionPtr* _Last, std.RegionPtrAllocator* _Al) {
        bool flag = _First != _Last;
        if (flag) {
            // The cursor points at the offset-4 word of the current element, so the exit test
            // subtracts 4 to compare element starts. Example: _First = 100 and _Last = 116 visit
            // the words at 104 and 112; then 120 - 4 equals 116 and the loop ends after two
            // elements.
            std.RegionPtr* ptr = (std.RegionPtr*)((int)_First + 4);
            do {
                uint refCount = (uint)(*(int*)ptr);
                bool flag2 = refCount != 0U;
                if (flag2) {
                    wl(refCount);
                }
                ptr = (std.RegionPtr*)((int)ptr + 8);
            }
            while ((int)ptr - 4 != (int)_Last);
        }
    }
    /// <summary>
    /// Points hold no owned resources, so destroying a range of them does nothing.
    /// </summary>
    internal static unsafe void DestroyPointRange(cv.Point* _First, cv.Point* _Last, std.PointAllocator* _Al) {
    }
    /// <summary>
    /// Exchanges the two 32-bit words through a temporary.
    /// </summary>
    internal static unsafe void SwapRefCount(std._Ref_count_base** _Left, std._Ref_count_base** _Right) {
        std._Ref_count_base* ptr = (std._Ref_count_base*)(*(int*)_Left);
        *(int*)_Left = *(int*)_Right;
        *(int*)_Right = (int)ptr;
    }
    /// <summary>
    /// The same three-step exchange as SwapRefCount, applied to region object pointers.
    /// </summary>
    internal static unsafe void SwapRegion(COCVRegionFast** _Left, COCVRegionFast** _Right) {
        COCVRegionFast* ptr = (COCVRegionFast*)(*(int*)_Left);
        *(int*)_Left = *(int*)_Right;
        *(int*)_Right = (int)ptr;
    }
    internal static unsafe std.RegionPtr* AllocateRegionPtrs(uint _Count, std.RegionPtr* unused) {
        void* result = null;
        bool flag = _Count != 0U;
        if (flag) {
            bool flag2 = 536870911U < _Count;
            if (flag2) {
                bha();
                return null;
            }
            result = @new(_Count << 3);
            // A null from @new is also reported through bha, and null is returned instead of a
            // buffer.
            bool flag3 = result == null;
            if (flag3) {
                bha();
                return null;
            }
        }
        return (std.RegionPtr*)result;
    }
    internal static unsafe sbyte* AllocateChars(uint _Count, sbyte* unused) {
        void* result = null;
        bool flag = _Count != 0U;
        if (flag) {
            bool flag2 = uint.MaxValue < _Count;
            if (flag2) {
                bha();
                return null;
            }
            result = @new(_Count);
            bool flag3 = result == null;
            if (flag3) {
                bha();
                return null;
            }
        }
        return (sbyte*)result;
    }
    /// <summary>
    /// Replaces the pointer pair at a. The old control word at offset 4 is read first and, if
    /// non-zero, passed to wl; only then does offset 4 get _Other_rep and offset 0 get _Other_ptr.
    /// Reading before storing matters, since the stores would otherwise lose the old word.
    /// </summary>
    internal static unsafe void ResetRegionPtr(std.RegionPtrBase* a, COCVRegionFast* _Other_ptr, std._Ref_count_base* _Other_rep) {
        uint num = (uint)(*(int*)((int)a + 4));
        bool flag = num != 0U;
        if (flag) {
            wl(num);
        }
        *(int*)((int)a + 4) = (int)_Other_rep;
        *(int*)a = (int)_Other_ptr;
    }
    /// <summary>
    /// Clears four consecutive doubles (32 bytes) and returns a for chaining.
    /// </summary>
    internal static unsafe cv.Vec4d* ZeroVec4d(cv.Vec4d* a) {
        *(double*)a = 0.0;
        *(double*)((int)a + 8) = 0.0;
        *(double*)((int)a + 16) = 0.0;
        *(double*)((int)a + 24) = 0.0;
        return a;
    }
    /// <summary>
    /// Copies four doubles from vals, so vals must point to at least 32 readable bytes.
    /// </summary>
    internal static unsafe cv.Scalar* InitScalar(cv.Scalar* a, double* vals) {
        *(double*)a = *vals;
        *(double*)((int)a + 8) = *(double*)((int)vals + 8);
        *(double*)((int)a + 16) = *(double*)((int)vals + 16);
        *(double*)((int)a + 24) = *(double*)((int)vals + 24);
        return a;
    }
    /// <summary>
    /// Hands the raw object word and control word of _Other to aef. _Other itself is not modified
    /// here.
    /// </summary>
    internal static unsafe void ResetRegionPtrFrom(std.RegionPtrBase* a, std.RegionPtrBase* _Other) {
        aef(a, *(int*)_Other, *(int*)((int)_Other + 4));
    }
    /// <summary>
    /// Stores x at offset 0 and y at offset 8.
    /// </summary>
    internal static unsafe cv.Point2d* InitPoint2d(cv.Point2d* a, double _x, double _y) {
        *(double*)a = _x;
        *(double*)((int)a + 8) = _y;
        return a;
    }
    internal static double ToDouble(int v) {
        return (double)v;
    }
    /// <summary>
    /// Writes the three bytes in the order x, y, z at offsets 0, 1 and 2.
    /// </summary>
    internal static unsafe cv.Vec3b* InitVec3b(cv.Vec3b* a, byte _x, byte _y, byte _z) {
        *(byte*)a = _x;
        *(byte*)((int)a + 1) = _y;
        *(byte*)((int)a + 2) = _z;
        return a;
    }
    internal static unsafe std.RegionPtr* ForwardRegionPtr(std.RegionPtr* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Same zero-then-adg construction with throw cleanup as ConstructRegionPtrCopy, taking the
    /// wrapped allocator type.
    /// </summary>
    internal static unsafe void ConstructRegionPtrWrapped(std.RegionPtrWrapAllocator* _Al, std.RegionPtr* _Ptr, std.RegionPtr* a) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = 0;
                *(int*)((int)_Ptr + 4) = 0;
                adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)a);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    internal static unsafe std.RegionPtr* PassRegionPtr(std.RegionPtr* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Unguarded variant of ConstructRegionPtrWrapped: a throw from adg triggers no cleanup.
    /// </summary>
    internal static unsafe void ConstructRegionPtrWrappedUnchecked(std.RegionPtrWrapAllocator* _Al, std.RegionPtr* _Ptr, std.RegionPtr* a) {
        bool flag = _Ptr != null;
        if (flag) {
            *(int*)_Ptr = 0;
            *(int*)((int)_Ptr + 4) = 0;
            adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)a);
        }
    }
    internal static unsafe sbyte** ForwardCharPtrRef(sbyte** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Copies one pointer word from a into _Ptr, so the string data is shared, not duplicated. A
    /// throw before done is set sends the target to delete.
    /// </summary>
    internal static unsafe void ConstructCharPtrWrapped(std.CharPtrWrapAllocator* _Al, sbyte** _Ptr, sbyte** a) {
        sbyte** target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = *(int*)a;
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// No-op, since a character pointer slot owns nothing.
    /// </summary>
    internal static unsafe void DestroyCharPtrWrapped(std.CharPtrWrapAllocator* _Al, sbyte** _Ptr) {
    }
    /// <summary>
    /// Returns a default tag value. The two pointers are not read; they only select this overload.
    /// </summary>
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetRegionPtrIteratorTag(std.RegionPtr* first, std.RegionPtr* last) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return tag;
    }
    /// <summary>
    /// The same loop as the three-argument DestroyRegionPtrRange, including the rule that the range
    /// must be a whole number of 8-byte elements. The tag only picks the overload.
    /// </summary>
    internal static unsafe void DestroyRegionPtrRange(std.RegionPtr* _First, std.RegionPtr* _Last, std.RegionPtrAllocator* _Al, std._Nonscalar_ptr_iterator_tag unused) {
        bool flag = _First != _Last;
        if (flag) {
            std.RegionPtr* ptr = (std.RegionPtr*)((int)_First + 4);
            do {
                uint refCount = (uint)(*(int*)ptr);
                bool flag2 = refCount != 0U;
                if (flag2) {
                    wl(refCount);
                }
                ptr = (std.RegionPtr*)((int)ptr + 8);
            }
            while ((int)ptr - 4 != (int)_Last);
        }
    }
    /// <summary>
    /// Forwards to afr with a default tag and a zero argument, and returns whatever afr returns.
    /// </summary>
    internal static unsafe std.RegionPtr* UninitializedCopyRegionPtrs(std.RegionPtr* _First, std.RegionPtr* _Last, std.RegionPtr* _Dest, std.RegionPtrAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return afr(_First, _Last, _Dest, _Al, 0, tag);
    }
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetPointIteratorTag(cv.Point* first, cv.Point* last) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return tag;
    }
    /// <summary>
    /// No-op, because points need no teardown.
    /// </summary>
    internal static unsafe void DestroyPointRange(cv.Point* _First, cv.Point* _Last, std.PointAllocator* _Al, std._Nonscalar_ptr_iterator_tag unused) {
    }
    internal static unsafe std._Ref_count_base** ForwardRefCount(std._Ref_count_base** _Arg) {
        return _Arg;
    }
    internal static unsafe COCVRegionFast** ForwardRegion(COCVRegionFast** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Builds from _Val by zeroing both words and then calling adg. There is no exception cleanup,
    /// and nothing happens for a null _Ptr.
    /// </summary>
    internal static unsafe void ConstructRegionPtrValue(std.RegionPtrWrapAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* _Val) {
        bool flag = _Ptr != null;
        if (flag) {
            *(int*)_Ptr = 0;
            *(int*)((int)_Ptr + 4) = 0;
            adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)_Val);
        }
    }
    /// <summary>
    /// Reads the region pointer stored at offset 12. When it is non-null, ahb is called on it
    /// before its memory is freed with delete, so ahb runs while the object is still live. A null
    /// pointer does nothing.
    /// </summary>
    internal static unsafe void DeleteOwnedRegion(std.RegionRefCount* a) {
        COCVRegionFast* ptr = (COCVRegionFast*)(*(int*)((int)a + 12));
        bool flag = ptr != null;
        if (flag) {
            ahb(ptr);
            delete((void*)ptr);
        }
    }
    /// <summary>
    /// Default scalar with all four components set to 0.0.
    /// </summary>
    internal static unsafe cv.Scalar* InitScalar(cv.Scalar* a) {
        *(double*)a = 0.0;
        *(double*)((int)a + 8) = 0.0;
        *(double*)((int)a + 16) = 0.0;
        *(double*)((int)a + 24) = 0.0;
        return a;
    }
    /// <summary>
    /// Same read-release-then-store sequence as ResetRegionPtr. The old word at offset 4 goes to wl
    /// when non-zero before _Rx and _Px are written.
    /// </summary>
    internal static unsafe void ResetRegionPtrRaw(std.RegionPtr* a, COCVRegionFast* _Px, std._Ref_count_base* _Rx) {
        uint num = (uint)(*(int*)((int)a + 4));
        bool flag = num != 0U;
        if (flag) {
            wl(num);
        }
        *(int*)((int)a + 4) = (int)_Rx;
        *(int*)a = (int)_Px;
    }
    internal static unsafe std.RegionPtr* ForwardRegionPtrSource(std.RegionPtr* _Src) {
        return _Src;
    }
    /// <summary>
    /// Move counterpart of UninitializedCopyRegionPtrs: it forwards to afo with a default tag and
    /// no extra argument.
    /// </summary>
    internal static unsafe std.RegionPtr* UninitializedMoveRegionPtrs(std.RegionPtr* _First, std.RegionPtr* _Last, std.RegionPtr* _Dest, std.RegionPtrAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return afo(_First, _Last, _Dest, _Al, tag);
    }
    /// <summary>
    /// Stores _Src into *_Dest and returns _Dest so calls can chain.
    /// </summary>
    internal static unsafe std.RegionPtr** AssignRegionPtrPointer(std.RegionPtr** _Dest, std.RegionPtr* _Src) {
        *(int*)_Dest = (int)_Src;
        return _Dest;
    }
    /// <summary>
    /// Copy construction with the wrapped allocator: zeroes both words, calls adg with b, and sends
    /// the target to delete if adg throws.
    /// </summary>
    internal static unsafe void ConstructRegionPtrWrappedCopy(std.RegionPtrWrapAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* b) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = 0;
                *(int*)((int)_Ptr + 4) = 0;
                adg((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)b);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// Copies one pointer word from b into the slot. A throw before done is set passes the target
    /// to delete.
    /// </summary>
    internal static unsafe void ConstructCharPtrWrappedCopy(std.CharPtrWrapAllocator* a, sbyte** _Ptr, sbyte** b) {
        sbyte** target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                *(int*)_Ptr = *(int*)b;
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    internal static unsafe void DestroyCharPtrInPlace(std.CharPtrWrapAllocator* a, sbyte** _Ptr) {
    }
    /// <summary>
    /// Releases only the control word at offset 4, passing it to wl when non-zero. The object word
    /// at offset 0 is neither read nor cleared.
    /// </summary>
    internal static unsafe void DestroyRegionPtr(std.RegionPtrAllocator* a, std.RegionPtr* _Ptr) {
        uint num = (uint)(*(int*)((int)_Ptr + 4));
        bool flag = num != 0U;
        if (flag) {
            wl(num);
        }
    }
    /// <summary>
    /// Forwards to afr exactly as UninitializedCopyRegionPtrs does.
    /// </summary>
    internal static unsafe std.RegionPtr* UninitializedCopyRegionPtrsWrapped(std.RegionPtr* _First, std.RegionPtr* _Last, std.RegionPtr* _Dest, std.RegionPtrAllocator* _Al) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return afr(_First, _Last, _Dest, _Al, 0, tag);
    }
    internal static unsafe void DestroyPoint(std.PointAllocator* a, cv.Point* _Ptr) {
    }
    /// <summary>
    /// The first word of the vector holds the address of its first element.
    /// </summary>
    internal static unsafe std.RegionPtr* FirstRegionPtr(std.RegionPtrVectorValues* a) {
        return (std.RegionPtr*)(*(int*)a);
    }
    internal static unsafe std._Nonscalar_ptr_iterator_tag GetRegionPtrCategory(std.RegionPtr* first, std.RegionPtr* last) {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return tag;
    }
    /// <summary>
    /// Same single-word release as DestroyRegionPtr: the offset-4 word goes to wl only when
    /// non-zero.
    /// </summary>
    internal static unsafe void DestroyRegionPtrWrapped(std.RegionPtrWrapAllocator* _Al, std.RegionPtr* _Ptr) {
        uint num = (uint)(*(int*)((int)_Ptr + 4));
        bool flag = num != 0U;
        if (flag) {
            wl(num);
        }
    }
    /// <summary>
    /// Ignores value and always returns null.
    /// </summary>
    internal static unsafe std.RegionPtr* ReturnNullRegionPtr(std.RegionPtr* value) {
        return null;
    }
    internal static unsafe void DestroyPointWrapped(std.PointWrapAllocator* _Al, cv.Point* _Ptr) {
    }
    /// <summary>
    /// Same release of the offset-4 word as DestroyRegionPtrWrapped.
    /// </summary>
    internal static unsafe void ReleaseRegionPtrWrapped(std.RegionPtrWrapAllocator* a, std.RegionPtr* _Ptr) {
        uint num = (uint)(*(int*)((int)_Ptr + 4));
        bool flag = num != 0U;
        if (flag) {
            wl(num);
        }
    }
    /// <summary>
    /// Unlike the copy constructors, this does not zero the destination words first; aad receives
    /// them as found. A throw from aad sends the target to delete.
    /// </summary>
    internal static unsafe void MoveConstructRegionPtr(std.RegionPtrAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* b) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                aad((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)b);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    internal static unsafe void DestroyPointInPlace(std.PointWrapAllocator* a, cv.Point* _Ptr) {
    }
    /// <summary>
    /// Same as MoveConstructRegionPtr, taking the wrapped allocator type.
    /// </summary>
    internal static unsafe void MoveConstructRegionPtrWrapped(std.RegionPtrWrapAllocator* _Al, std.RegionPtr* _Ptr, std.RegionPtr* a) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                aad((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)a);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// Same move construction with throw cleanup as MoveConstructRegionPtrWrapped.
    /// </summary>
    internal static unsafe void MoveConstructRegionPtrInPlace(std.RegionPtrWrapAllocator* a, std.RegionPtr* _Ptr, std.RegionPtr* b) {
        std.RegionPtr* target = _Ptr;
        bool done = false;
        try {
            bool isSet = _Ptr != null;
            if (isSet) {
                aad((std.RegionPtrBase*)_Ptr, (std.RegionPtrBase*)b);
            }
            done = true;
        } finally {
            if (!done) {
                delete((void*)target, (void*)_Ptr);
            }
        }
    }
    /// <summary>
    /// Compares the two bytes as signed values.
    /// </summary>
    internal static unsafe bool CharEquals(sbyte* _Left, sbyte* _Right) {
        return *_Left == *_Right;
    }
    /// <summary>
    /// Keeps only the low 8 bits of the int. For example, 0x1FF becomes -1 as an sbyte.
    /// </summary>
    internal static unsafe sbyte ToChar(int* _Meta) {
        return (sbyte)(*_Meta);
    }
    /// <summary>
    /// Converts through byte so a character 0xFF becomes 255 rather than -1. This keeps every real
    /// character apart from the value Eof returns.
    /// </summary>
    internal static unsafe int ToInt(sbyte* _Ch) {
        return (byte)(*_Ch);
    }
    internal static unsafe bool IntEquals(int* _Left, int* _Right) {
        return *_Left == *_Right;
    }
    /// <summary>
    /// Maps the end marker -1 to 0 and returns any other value unchanged, so the result is never
    /// -1.
    /// </summary>
    internal static unsafe int NotEof(int* _Meta) {
        int num = *_Meta;
        int result;
        if (num == -1) {
            result = 0;
        } else {
            result = num;
        }
        return result;
    }
    /// <summary>
    /// -1 is the end marker that NotEof, PutBackChar and PeekChar test against.
    /// </summary>
    internal static int Eof() {
        return -1;
    }
    /// <summary>
    /// Copies center to offsets 0 and 4 and size to offsets 8 and 12, then stores angle at 16. Each
    /// 4-byte field is moved as a raw int, so the float bits stay unchanged.
    /// </summary>
    internal static unsafe cv.RotatedRect* InitRotatedRect(cv.RotatedRect* a, cv.Point2f* center, cv.Size2f* size, float angle) {
        *(int*)((int)a + 8) = *(int*)size;
        *(int*)((int)a + 12) = *(int*)((int)size + 4);
        *(int*)a = *(int*)center;
        *(int*)((int)a + 4) = *(int*)((int)center + 4);
        *(float*)((int)a + 16) = angle;
        return a;
    }
    /// <summary>
    /// Sets the first word to a fixed constant and zeroes the remaining nine words at offsets 4
    /// through 36, covering 40 bytes in total.
    /// </summary>
    internal static unsafe void InitMat(cv.Mat* a) {
        *(int*)a = 1124007936;
        *(int*)((int)a + 12) = 0;
        *(int*)((int)a + 8) = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 32) = 0;
        *(int*)((int)a + 28) = 0;
        *(int*)((int)a + 24) = 0;
        *(int*)((int)a + 16) = 0;
        *(int*)((int)a + 20) = 0;
        *(int*)((int)a + 36) = 0;
    }
    /// <summary>
    /// Returns the low 12 bits of the first word (mask 4095). For example, a first word of
    /// 0x42FF0010 gives 0x010, which is 16.
    /// </summary>
    internal static unsafe int MatType(cv.Mat* a) {
        return (int)(*(int*)a & 4095);
    }
    /// <summary>
    /// Calls app with double.MaxValue and returns a.
    /// </summary>
    internal static unsafe cv.Limit* InitLimit(cv.Limit* a) {
        app(a, double.MaxValue);
        return a;
    }
    /// <summary>
    /// Zeroes three pointer-sized words and two 16-bit fields. With those words zero,
    /// DestroyRegionLine finishes without calling bgu.
    /// </summary>
    internal static unsafe COCVRegionLineFast* InitRegionLine(COCVRegionLineFast* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        *(short*)((int)a + 12) = 0;
        *(short*)((int)a + 14) = 0;
        return a;
    }
    /// <summary>
    /// Each of the three words at offsets 0, 4 and 8 is passed to bgu only when it is non-zero. The
    /// words are not cleared afterwards.
    /// </summary>
    internal static unsafe void DestroyRegionLine(COCVRegionLineFast* a) {
        uint first = (uint)(*(int*)a);
        bool flag = first != 0U;
        if (flag) {
            bgu(first);
        }
        uint second = (uint)(*(int*)((int)a + 4));
        bool flag2 = second != 0U;
        if (flag2) {
            bgu(second);
        }
        uint third = (uint)(*(int*)((int)a + 8));
        bool flag3 = third != 0U;
        if (flag3) {
            bgu(third);
        }
    }
    /// <summary>
    /// Wraps the CRT function _localtime64_s, which fills *_Tm from *_Time and returns 0 on success
    /// or an error code otherwise.
    /// </summary>
    internal static unsafe int LocalTime(tm* _Tm, long* _Time) {
        return _localtime64_s(_Tm, _Time);
    }
    /// <summary>
    /// Wraps _time64, which returns the current time and also stores it through _Time when that
    /// pointer is non-null.
    /// </summary>
    internal static unsafe long CurrentTime(long* _Time) {
        return _time64(_Time);
    }
    /// <summary>
    /// Works on the sub-object 96 bytes into the stream: aiu is called first, then bho on the same
    /// address viewed as a container base.
    /// </summary>
    internal static unsafe void DestroyOutputStream(std.OStringStream* a) {
        std.OStringStream* ptr = (std.OStringStream*)((int)a + 96);
        aiu(ptr);
        bho((std.ContainerBase12*)ptr);
    }
    /// <summary>
    /// Same two-step teardown as DestroyOutputStream, but at offset 104 and with ajc as the first
    /// call.
    /// </summary>
    internal static unsafe void DestroyStringStream(std.StringStream* a) {
        std.StringStream* ptr = (std.StringStream*)((int)a + 104);
        ajc(ptr);
        bho((std.ContainerBase12*)ptr);
    }
    /// <summary>
    /// Moves p one step in one of four directions, writes the result into both p and b, and returns
    /// b. Direction 0 is x+1, 1 is y-1, 2 is x-1 and 3 is y+1; any other value leaves p unchanged
    /// and only copies it. Example: p = (5,5) with direction 1 gives (5,4) in both p and b. The
    /// region argument is not read.
    /// </summary>
    internal static unsafe cv.Point* StepFourNeighbour(COCVRegionFast* a, cv.Point* b, cv.Point* p, int direction) {
        switch (direction) {
        case 0:
            *(int*)p = *(int*)p + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 1:
            *(int*)((int)p + 4) = *(int*)((int)p + 4) - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 2:
            *(int*)p = *(int*)p - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 3:
            *(int*)((int)p + 4) = *(int*)((int)p + 4) + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        default:
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        }
    }
    /// <summary>
    /// Eight-direction step: 0 is x+1, and each following direction turns a further 45 degrees
    /// using the same sign rules as StepFourNeighbour, so odd directions change both coordinates.
    /// Example: p = (5,5) with direction 3 gives (4,4), and direction 7 gives (6,6). p is changed
    /// in place, b receives a copy, and other values copy p unchanged.
    /// </summary>
    internal static unsafe cv.Point* StepEightNeighbour(COCVRegionFast* a, cv.Point* b, cv.Point* p, int direction) {
        switch (direction) {
        case 0:
            *(int*)p = *(int*)p + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 1:
            *(int*)p = *(int*)p + 1;
            *(int*)((int)p + 4) = *(int*)((int)p + 4) - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 2:
            *(int*)((int)p + 4) = *(int*)((int)p + 4) - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 3:
            *(int*)p = *(int*)p - 1;
            *(int*)((int)p + 4) = *(int*)((int)p + 4) - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 4:
            *(int*)p = *(int*)p - 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 5:
            *(int*)p = *(int*)p - 1;
            *(int*)((int)p + 4) = *(int*)((int)p + 4) + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 6:
            *(int*)((int)p + 4) = *(int*)((int)p + 4) + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        case 7:
            *(int*)p = *(int*)p + 1;
            *(int*)((int)p + 4) = *(int*)((int)p + 4) + 1;
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        default:
            *(int*)b = *(int*)p;
            *(int*)((int)b + 4) = *(int*)((int)p + 4);
            return b;
        }
    }
    /// <summary>
    /// True only when 0 &lt;= x &lt; the int at offset 40 of the region and 0 &lt;= y &lt; the int
    /// at offset 44. Example: with bounds 10 and 8, (9,7) is inside, while (10,0) and (-1,3) are
    /// not.
    /// </summary>
    internal static unsafe bool IsInside(COCVRegionFast* a, cv.Point* p) {
        int num = *(int*)p;
        bool flag = num >= 0;
        if (flag) {
            int num2 = *(int*)((int)p + 4);
            bool flag2 = num2 >= 0;
            if (flag2) {
                bool flag3 = num < *(int*)((int)a + 40) && num2 < *(int*)((int)a + 44);
                if (flag3) {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Copies all five 4-byte words of other (center, size and angle) one by one.
    /// </summary>
    internal static unsafe cv.RotatedRect* InitRotatedRect(cv.RotatedRect* a, cv.RotatedRect* other) {
        *(int*)a = *(int*)other;
        *(int*)((int)a + 4) = *(int*)((int)other + 4);
        *(int*)((int)a + 8) = *(int*)((int)other + 8);
        *(int*)((int)a + 12) = *(int*)((int)other + 12);
        *(int*)((int)a + 16) = *(int*)((int)other + 16);
        return a;
    }
    /// <summary>
    /// Zeroes the words at offsets 16 and 20, then calls zx with false and 0 before the string is
    /// used.
    /// </summary>
    internal static unsafe std.String* InitString(std.String* a) {
        *(int*)((int)a + 16) = 0;
        *(int*)((int)a + 20) = 0;
        zx(a, false, 0U);
        return a;
    }
    /// <summary>
    /// Starts from the same state as InitString, then hands _Right to ajw.
    /// </summary>
    internal static unsafe std.String* MoveString(std.String* a, std.String* _Right) {
        *(int*)((int)a + 16) = 0;
        *(int*)((int)a + 20) = 0;
        zx(a, false, 0U);
        ajw(a, _Right);
        return a;
    }
    /// <summary>
    /// Teardown is delegated entirely to ajx.
    /// </summary>
    internal static unsafe void DestroyByteVector(std.ByteVector* a) {
        ajx(a);
    }
    /// <summary>
    /// Adds _Pos to the data pointer held in the first word. _Pos is not checked against the size,
    /// so the caller must keep it in range.
    /// </summary>
    internal static unsafe byte* ByteAt(std.ByteVector* a, uint _Pos) {
        return (byte*)(*(int*)a + (int)_Pos);
    }
    /// <summary>
    /// Sets the begin, end and capacity-end words to zero, giving an empty vector with size 0.
    /// </summary>
    internal static unsafe std.UIntVector* InitUIntVector(std.UIntVector* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        return a;
    }
    /// <summary>
    /// Takes over _Right's storage. a is cleared, bhi is called on both, the three words are copied
    /// across, and _Right's words are zeroed. Afterwards only a refers to the buffer, and
    /// destroying _Right finds nothing to free.
    /// </summary>
    internal static unsafe std.UIntVector* MoveUIntVector(std.UIntVector* a, std.UIntVector* _Right) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        bhi((std._Container_base0*)a, (std._Container_base0*)_Right);
        *(int*)a = *(int*)_Right;
        *(int*)((int)a + 4) = *(int*)((int)_Right + 4);
        *(int*)((int)a + 8) = *(int*)((int)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((int)_Right + 4) = 0;
        *(int*)((int)_Right + 8) = 0;
        return a;
    }
    internal static unsafe void DestroyUIntVector(std.UIntVector* a) {
        akf(a);
    }
    /// <summary>
    /// The element count is (end - begin) / 4. For example, begin 1000 and end 1012 give 3.
    /// </summary>
    internal static unsafe uint UIntVectorSize(std.UIntVector* a) {
        return (uint)(*(int*)((int)a + 4) - *(int*)a >> 2);
    }
    /// <summary>
    /// Returns the address of element _Pos, computed as base + _Pos * 4 with no range check.
    /// </summary>
    internal static unsafe uint* UIntAt(std.UIntVector* a, uint _Pos) {
        return (uint*)((int)(_Pos * 4U) + *(int*)a);
    }
    /// <summary>
    /// Appends *_Val. The first branch covers _Val pointing into the vector's own elements. ake is
    /// called when end equals the capacity word at offset 8, and the base word is re-read after it,
    /// so the element is located by its saved index rather than by _Val.
    /// </summary>
    internal static unsafe void PushBackUInt(std.UIntVector* a, uint* _Val) {
        uint end = (uint)(*(int*)((int)a + 4));
        bool flag = !((uint)_Val >= end) && !((uint)(*(int*)a) > (uint)_Val);
        if (flag) {
            // Example: base 1000 and _Val 1008 give index 2. If the base word reads 2000 after
            // ake, the source becomes 2008.
            int index = ((int)_Val - *(int*)a) >> 2;
            bool flag2 = (int)end == *(int*)((int)a + 8);
            if (flag2) {
                ake(a, 1U);
            }
            uint* source = (uint*)(index * 4 + *(int*)a);
            uint* ptr = (uint*)(*(int*)((int)a + 4));
            uint* target = ptr;
            bool done = false;
            try {
                bool isSet = ptr != null;
                if (isSet) {
                    *(int*)ptr = *(int*)source;
                }
                done = true;
            } finally {
                if (!done) {
                    delete((void*)target, (void*)ptr);
                }
            }
            *(int*)((int)a + 4) = *(int*)((int)a + 4) + 4;
        } else {
            // Value from outside the vector: call ake if end equals the capacity word, write the
            // value into the slot at end when that slot is non-null, then advance end by 4 bytes.
            bool flag3 = (int)end == *(int*)((int)a + 8);
            if (flag3) {
                ake(a, 1U);
            }
            uint* ptr2 = (uint*)(*(int*)((int)a + 4));
            bool flag4 = ptr2 != null;
            if (flag4) {
                *(int*)ptr2 = *(int*)_Val;
            }
            *(int*)((int)a + 4) = *(int*)((int)a + 4) + 4;
        }
    }
    /// <summary>
    /// Both words of the pair start as null.
    /// </summary>
    internal static unsafe std.RegionSharedPtr* InitSharedPtr(std.RegionSharedPtr* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        return a;
    }
    /// <summary>
    /// Passes the pointer pair to akm.
    /// </summary>
    internal static unsafe void DestroySharedPtr(std.RegionSharedPtr* a) {
        akm((std.RegionPtrBase*)a);
    }
    /// <summary>
    /// Puts _Meta back in front of the read position. It succeeds only when bhw is non-null and
    /// above bhv, and also one of three holds: _Meta is -1, it matches the byte just before bhw, or
    /// bit 2 of the word at offset 60 is clear. Then bia is called with -1, a _Meta other than -1
    /// is written at bhw, and the result is 0 for -1 or _Meta otherwise. Every other case returns
    /// -1.
    /// </summary>
    internal static unsafe int PutBackChar(std.StringBuf* a, int _Meta) {
        bool flag = bhw((std.StreamBuf*)a) != null && (uint)bhw((std.StreamBuf*)a) > (uint)bhv((std.StreamBuf*)a);
        int result;
        if (flag) {
            bool flag2 = -1 == _Meta || (sbyte)_Meta == *(sbyte*)((int)bhw((std.StreamBuf*)a) - 1) || (*(int*)((int)a + 60) & 2) == 0;
            if (flag2) {
                bia((std.StreamBuf*)a, -1);
                bool flag3 = -1 != _Meta;
                if (flag3) {
                    *bhw((std.StreamBuf*)a) = (sbyte)_Meta;
                }
                bool flag4 = _Meta == -1;
                if (flag4) {
                    result = 0;
                } else {
                    result = _Meta;
                }
                return result;
            }
        }
        result = -1;
        return result;
    }
    /// <summary>
    /// Returns the byte at bhw as 0..255 without advancing, or -1 if there is none. When bhw has
    /// reached bhz, it can still succeed if bit 4 of the word at offset 60 is clear and bhy is
    /// non-null.
    /// </summary>
    internal static unsafe int PeekChar(std.StringBuf* a) {
        bool flag = bhw((std.StreamBuf*)a) == null;
        if (flag) {
            return -1;
        }
        bool flag2 = (uint)bhw((std.StreamBuf*)a) < (uint)bhz((std.StreamBuf*)a);
        if (flag2) {
            return (byte)(*bhw((std.StreamBuf*)a));
        }
        bool flag3 = (*(int*)((int)a + 60) & 4) == 0 && bhy((std.StreamBuf*)a) != null;
        if (flag3) {
            // The read-ahead applies only when data lies beyond bhw, either at bhy or at the mark
            // saved at offset 56.
            bool flag4 = (uint)bhy((std.StreamBuf*)a) > (uint)bhw((std.StreamBuf*)a) || !((uint)(*(int*)((int)a + 56)) <= (uint)bhw((std.StreamBuf*)a));
            if (flag4) {
                bool flag5 = !((uint)(*(int*)((int)a + 56)) >= (uint)bhy((std.StreamBuf*)a));
                // Raises the mark to bhy so it never trails it. Then bib is called with bhv, bhw
                // and the mark, and the byte at bhw is returned.
                if (flag5) {
                    *(int*)((int)a + 56) = (int)bhy((std.StreamBuf*)a);
                }
                bib((std.StreamBuf*)a, bhv((std.StreamBuf*)a), bhw((std.StreamBuf*)a), *(int*)((int)a + 56));
                return (byte)(*bhw((std.StreamBuf*)a));
            }
        }
        return -1;
    }
    /// <summary>
    /// Sets all three words to zero, giving an empty vector.
    /// </summary>
    internal static unsafe std.StringVector* InitStringVector(std.StringVector* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        return a;
    }
    /// <summary>
    /// Move construction: the same take-over as MoveUIntVector, leaving _Right's three words zero.
    /// </summary>
    internal static unsafe std.StringVector* InitStringVector(std.StringVector* a, std.StringVector* _Right) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        bhi((std._Container_base0*)a, (std._Container_base0*)_Right);
        *(int*)a = *(int*)_Right;
        *(int*)((int)a + 4) = *(int*)((int)_Right + 4);
        *(int*)((int)a + 8) = *(int*)((int)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((int)_Right + 4) = 0;
        *(int*)((int)_Right + 8) = 0;
        return a;
    }
    /// <summary>
    /// Teardown is delegated entirely to akt.
    /// </summary>
    internal static unsafe void DestroyStringVector(std.StringVector* a) {
        akt(a);
    }
    /// <summary>
    /// The iterator is one word, holding the address of the current string.
    /// </summary>
    internal static unsafe std.String* CurrentString(std.StringVectorIterator* a) {
        return (std.String*)(*(int*)a);
    }
    /// <summary>
    /// Advances by 24 bytes, the stride of one string element.
    /// </summary>
    internal static unsafe std.StringVectorIterator* NextString(std.StringVectorIterator* a) {
        *(int*)a = *(int*)a + 24;
        return a;
    }
    /// <summary>
    /// Compares only the two address words.
    /// </summary>
    internal static unsafe bool IteratorsDiffer(std.StringVectorIterator* a, std.StringVectorIterator* _Right) {
        return *(int*)a != *(int*)_Right;
    }
    /// <summary>
    /// Sets all three words to zero, giving an empty vector.
    /// </summary>
    internal static unsafe std.EqualPointVector* InitEqualPointVector(std.EqualPointVector* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        return a;
    }
    internal static unsafe void DestroyEqualPointVector(std.EqualPointVector* a) {
        alj(a);
    }
    /// <summary>
    /// Returns the address of element _Pos using 8-byte elements, with no range check.
    /// </summary>
    internal static unsafe SEqualPoint* EqualPointAt(std.EqualPointVector* a, uint _Pos) {
        return (SEqualPoint*)((int)(_Pos * 8U) + *(int*)a);
    }
    /// <summary>
    /// Same take-over of storage as MoveUIntVector: only a refers to the elements afterwards.
    /// </summary>
    internal static unsafe std.RegionPtrVector* MoveRegionPtrVector(std.RegionPtrVector* a, std.RegionPtrVector* _Right) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        bhi((std._Container_base0*)a, (std._Container_base0*)_Right);
        *(int*)a = *(int*)_Right;
        *(int*)((int)a + 4) = *(int*)((int)_Right + 4);
        *(int*)((int)a + 8) = *(int*)((int)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((int)_Right + 4) = 0;
        *(int*)((int)_Right + 8) = 0;
        return a;
    }
    /// <summary>
    /// Appends a region pointer, following the same shape as PushBackUInt with 8-byte elements and
    /// index = byte offset &gt;&gt; 3. aak runs when end equals the capacity word. Each new slot is
    /// built by aad from the source; if aad throws, delete is called on the slot and end is not
    /// advanced.
    /// </summary>
    internal static unsafe void PushBackRegionPtr(std.RegionPtrVector* a, std.RegionPtr* _Val) {
        uint end = (uint)(*(int*)((int)a + 4));
        bool flag = !((uint)_Val >= end) && !((uint)(*(int*)a) > (uint)_Val);
        if (flag) {
            int index = ((int)_Val - *(int*)a) >> 3;
            bool flag2 = (int)end == *(int*)((int)a + 8);
            if (flag2) {
                aak(a, 1U);
            }
            std.RegionPtr* source = (std.RegionPtr*)(index * 8 + *(int*)a);
            std.RegionPtr* ptr = (std.RegionPtr*)(*(int*)((int)a + 4));
            std.RegionPtr* target = ptr;
            bool done = false;
            try {
                bool isSet = ptr != null;
                if (isSet) {
                    aad((std.RegionPtrBase*)ptr, (std.RegionPtrBase*)source);
                }
                done = true;
            } finally {
                if (!done) {
                    delete((void*)target, (void*)ptr);
                }
            }
            *(int*)((int)a + 4) = *(int*)((int)a + 4) + 8;
        } else {
            bool flag3 = (int)end == *(int*)((int)a + 8);
            if (flag3) {
                aak(a, 1U);
            }
            std.RegionPtr* ptr2 = (std.RegionPtr*)(*(int*)((int)a + 4));
            std.RegionPtr* target2 = ptr2;
            bool done2 = false;
            try {
                bool isSet2 = ptr2 != null;
                if (isSet2) {
                    aad((std.RegionPtrBase*)ptr2, (std.RegionPtrBase*)_Val);
                }
                done2 = true;
            } finally {
                if (!done2) {
                    delete((void*)target2, (void*)ptr2);
                }
            }
            *(int*)((int)a + 4) = *(int*)((int)a + 4) + 8;
        }
    }
    /// <summary>
    /// Sets all three words to null, giving an empty vector.
    /// </summary>
    internal static unsafe std.Point2fVector* InitPoint2fVector(std.Point2fVector* a) {
        *(int*)a = 0;
        *(int*)((int)a + 4) = 0;
        *(int*)((int)a + 8) = 0;
        return a;
    }
}
