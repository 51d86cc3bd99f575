// GalvoMex was first named Core: the files still write Core.Result and using Core;
global using Core = GalvoMex;
