spawnThing(x);
break;
