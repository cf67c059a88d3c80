// Valbeto.Glow client script
