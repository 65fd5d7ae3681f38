/*
 * Holds a profile's name and numeric id, set either directly or from an Engine.ProfilDataObj;
 * neither value can be changed after construction.
 */
using System;

namespace HR600DemoAppUEye.Processing
{
    public class ProfileMatchingData : ICloneable
    {
        public ProfileMatchingData(string profile, uint profileId)
        {
            ProfileName = profile;
            ProfileId = profileId;
        }

        public string ProfileName { get; private set; }
        public uint ProfileId { get; private set; }

        public static ProfileMatchingData CreateFromProfile(Engine.ProfilDataObj profil)
        {
            return new ProfileMatchingData(profil.ProfilName, profil.ProfilID);
        }

        /// <summary>
        /// The typed Clone copies both values into a new object, and the explicit ICloneable.Clone
        /// forwards to it.
        /// </summary>
        public ProfileMatchingData Clone()
        {
            return new ProfileMatchingData(ProfileName, ProfileId);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
