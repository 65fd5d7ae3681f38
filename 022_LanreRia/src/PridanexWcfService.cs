using System.ServiceModel;

namespace LanreRia
{
}
