target = obj_hero;
obj_hero.hp = global.level;
