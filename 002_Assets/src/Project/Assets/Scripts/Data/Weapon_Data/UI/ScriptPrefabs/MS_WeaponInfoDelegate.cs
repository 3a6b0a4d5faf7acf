// Told of a weapon (its UID) that was changed or chosen in a weapon screen.
public delegate void MS_WeaponInfoDelegate(int weaponUID);
