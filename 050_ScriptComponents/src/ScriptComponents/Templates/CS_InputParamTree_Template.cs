    // Declares {7F0A2DDA-D43D} as a DataTree that stays null.
    DataTree<{C62D29C7-F213}> {7F0A2DDA-D43D} = null;
