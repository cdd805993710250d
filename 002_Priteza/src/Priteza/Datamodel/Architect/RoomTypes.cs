/*
 * Enumerates room kinds in steps of ten, with None as zero.
 */
using Priteza.Datamodel;
using Priteza.Datamodel.Architect;
using Priteza.Framework.Panorama;

namespace Priteza.Datamodel.Architect
{
    public enum RoomTypes
    {
        /// <summary>
        /// None is also the default value of an unset RoomTypes field.
        /// </summary>
        None = 0,
        Bathroom = 10,
        LivingRoom = 20,
        Kitchen = 30,
        Pool = 40,
        PublicArea = 50,
        Exterior = 60
    }
}
