/*
 * Exposes a device's capacity, used count and a set of on/off states, all kept in the shared Flags
 * bit field and the level and Counter members. Writing Capacity also recomputes the Limited bit,
 * Remaining is derived from Capacity and Used, and each boolean setter goes through SetFlag.
 * Capacity and SetFlag reject writes unless IsOpen is true. Getters call BeforeFieldChange before
 * reading.
 */
namespace Errors
{
    using System;

    internal partial class DeviceState
    {
        public short Capacity
        {
            get
            {
                bool beforeWrite;
                beforeWrite = BeforeFieldChange();

                return level;
            }
            set
            {
                // Writes are only allowed while open; otherwise the exception is thrown before
                // level or Flags change.
                if (!IsOpen)
                {
                    throw new System.InvalidOperationException(Messages.GetMessage(12217));
                }

                level = value;

                // Zero, negative or 0x7fff (short.MaxValue) mean no limit, so Limited is cleared:
                // 50 sets the bit, 0 or 0x7fff clears it. IsLimited has no setter, so this is the
                // only shown place that changes that bit.
                if (level <= 0 || level == 0x7fff)
                    Flags &= ~TokenFlags.Limited;
                else
                    Flags |= TokenFlags.Limited;
            }
        }

        public short Used
        {
            get
            {
                bool beforeWrite;
                beforeWrite = BeforeFieldChange();
                // Without the HasCounter bit there is no counter to read, so Used reports 0.
                if ((Flags & TokenFlags.HasCounter) != 0)
                {
                    return (short)Counter.Value;
                }
                return 0;
            }
            set
            {
                BeforeFieldChange();
                // When HasCounter is clear, the value is dropped without error.
                if ((Flags & TokenFlags.HasCounter) != 0)
                {
                    Counter.Value = value;
                }
            }
        }

        public short Remaining
        {
            get
            {
                short remaining = (short)(Capacity - Used);
                // Clamped at zero: Capacity 10 and Used 3 give 7, but Capacity 5 and Used 7 give
                // -2, which is returned as 0.
                if (remaining < 0)
                {
                    remaining = 0;
                }
                return remaining;
            }
        }

        public bool IsLimited
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.Limited) != 0;
            }
        }

        public bool IsVisible
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsVisible) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsVisible, value);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsReadOnly) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsReadOnly, value);
            }
        }

        public bool IsEncrypted
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsEncrypted) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsEncrypted, value);
            }
        }

        public bool IsArchived
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsArchived) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsArchived, value);
            }
        }

        public bool IsExpired
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsExpired) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsExpired, value);
            }
        }

        public bool IsCompressed
        {
            get
            {
                BeforeFieldChange();
                return (Flags & TokenFlags.IsCompressed) != 0;
            }
            set
            {
                SetFlag(TokenFlags.IsCompressed, value);
            }
        }

        /// <summary>
        /// Sets the bit when value is true and clears it otherwise, leaving all other bits of Flags
        /// as they were.
        /// </summary>
        private void SetFlag(TokenFlags flag, bool value)
        {
            if (!IsOpen)
            {
                throw new System.InvalidOperationException(Messages.GetMessage(12217));
            }

            if (value)
            {
                Flags |= flag;
                return;
            }

            Flags &= ~flag;
        }
    }
}
