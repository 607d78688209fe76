/*
 * User subtype with no members of its own, telling professional users apart by type.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Domain;

public class ProfessionalUser : User
{
}
