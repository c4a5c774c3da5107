namespace ValheimMenu
{
    // Cada tipo de superfície tem parâmetros de neve distintos;
    // o kind entra na chave de cache, então mudar um limite só regenera aquela família.
    internal enum SurfaceKind
    {
        /// <summary>
        /// The names here are written into cache keys and disk settings hashes, so renaming one
        /// makes its cache entries miss.
        /// </summary>
        Foliage,
        Grass,
        Bark,
        Particle,
    }
}
