/*
 * Reports whether an entity is modified or deleted and gives its period start. It also marks
 * entities as modified and loads a reference by name.
 */
using System.Threading.Tasks;

namespace Fenrerix.Domain;

public interface IDbEntityService
{
    bool IsModified(object o);
    bool IsDeleted(object o);
    System.DateTime GetPeriodStart(object o);

    void SetModified(object entity);
    Task LoadReferenceAsync<T>(T entry, string name);
}
