/*
 * Sort direction for ordering results; Ascending is the default value, zero.
 */
namespace Jalrelix.RelationalAlgebra {
    public enum OrderDirectionEnum {
        Ascending,
        Descending
    }
}
