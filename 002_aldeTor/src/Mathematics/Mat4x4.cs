namespace aldeTor.Mathematics
{
    /// <summary>
    /// Indices into a 16-element matrix; rm names transpose the cm names.
    /// </summary>
    public enum eMat4x4
    {
        cm11 = 0,
        cm12 = 1,
        cm13 = 2,
        cm14 = 3,

        cm21 = 4,
        cm22 = 5,
        cm23 = 6,
        cm24 = 7,

        cm31 = 8,
        cm32 = 9,
        cm33 = 10,
        cm34 = 11,

        cm41 = 12,
        cm42 = 13,
        cm43 = 14,
        cm44 = 15,

        rm11 = 0,
        rm12 = 4,
        rm13 = 8,
        rm14 = 12,

        rm21 = 1,
        rm22 = 5,
        rm23 = 9,
        rm24 = 13,

        rm31 = 2,
        rm32 = 6,
        rm33 = 10,
        rm34 = 14,

        rm41 = 3,
        rm42 = 7,
        rm43 = 11,
        rm44 = 15,

        /// <summary>
        /// Translation sits at 12, 13, 14, the same slots as cm41..cm43 and rm14..rm34.
        /// </summary>
        trans_x = 12,
        trans_y = 13,
        trans_z = 14
    }
    
    /// <summary>
    /// Order in which Euler rotations are applied.
    /// </summary>
    public enum eRotOrder
    {
        XYZ = 0,
        ZYX
    }       
}
