break;
missingThing();
