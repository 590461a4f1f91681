-- Stand-in for the game client's init.lua.
print("Ixlera")
