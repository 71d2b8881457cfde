/*
 * Structure kinds for a Site, running from Unknown at 0 to Other at 8.
 */
namespace Dravoto.Models.JobModels
{
    public enum StructureType
    {
        Unknown = 0,
        Tower = 1,
        Pole = 2,
        Monopole = 3,
        Building = 4,
        LatticeTower = 5,
        BuildingMast = 6,
        BuildingAntenna = 7,
        Other = 8  
    }
}
