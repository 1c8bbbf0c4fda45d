/*
 * Defines two int-backed user roles: Admin equals 0 and Normal equals 1.
 */
namespace MPA.Shared {
    public enum UserRole : int {
        Admin,
        Normal
    }
}
