/*
 * Indices into a nine-float 3x3 matrix. An rm name for row R, column C sits at (R-1) + (C-1)*3, so
 * rm12 is 3, while cm names run in storage order.
 */
using aldeTor.Mathematics;

namespace aldeTor.Mathematics
{
    public enum eMat3x3
    {
        cm11 = 0,
        cm12 = 1,
        cm13 = 2,

        cm21 = 3,
        cm22 = 4,
        cm23 = 5,

        cm31 = 6,
        cm32 = 7,
        cm33 = 8,

        rm11 = 0,
        rm12 = 3,
        rm13 = 6,

        rm21 = 1,
        rm22 = 4,
        rm23 = 7,

        rm31 = 2,
        rm32 = 5,
        rm33 = 8   
    }
}
