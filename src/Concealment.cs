namespace GearVisibility
{
    // Hides the helmet and cape slots of the character being drawn.
    //
    // The fields are only blanked for the duration of the vanilla call, so the
    // rest of the game keeps seeing the real equipment.
    public static class Concealment
    {
        public static T[] Hide<T>(bool hideHelmet, bool hideCape, ref T helmet, ref T cape) where T : class
        {
            // With nothing to blank, null tells Restore to leave both slots alone.
            if (!(hideHelmet && helmet != null) && !(hideCape && cape != null))
            {
                return null;
            }

            // Both originals are kept, so Restore can write both back without checking which were
            // hidden.
            var saved = new T[] { helmet, cape };
            if (hideHelmet) helmet = null;
            if (hideCape) cape = null;
            return saved;
        }

        public static void Restore<T>(T[] saved, ref T helmet, ref T cape) where T : class
        {
            if (saved == null) return;

            helmet = saved[0];
            cape = saved[1];
        }
    }
}
